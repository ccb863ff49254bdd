/*
 * Builds InputNumber<TValue> components into a Blazor render tree, with TValue inferred from the
 * bound value, its change callback and its field expression. Each helper opens the component at
 * position seq, adds the id, class and disabled attributes and then the Value, ValueChanged and
 * ValueExpression binding, and closes it. The two helpers have identical bodies.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

#pragma warning disable CS0436 // Type conflicts with imported type

namespace __Blazor.Zenvolin.VRC.OSCLink.Razor.Components.Sessions.StatePropertyEditView
{
    file static class TypeInference
    {
        /// <summary>
        /// The DynamicallyAccessedMembers annotation keeps all of TValue's members when the app is
        /// trimmed.
        /// </summary>
        public static void CreateInputNumber_0<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Object? __arg0, int __seq1, global::System.Object? __arg1, int __seq2, global::System.Object? __arg2, int __seq3, TValue? __arg3, int __seq4, global::Microsoft.AspNetCore.Components.EventCallback<TValue?> __arg4, int __seq5, global::System.Linq.Expressions.Expression<global::System.Func<TValue?>> __arg5)
        {
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.InputNumber<TValue>>(seq);
        // InputNumber does not declare id, class or disabled as parameters, so they are captured
        // as additional attributes on the rendered input element.
        __builder.AddComponentParameter(__seq0, "id", __arg0);
        __builder.AddComponentParameter(__seq1, "class", __arg1);
        __builder.AddComponentParameter(__seq2, "disabled", __arg2);
        // Value and ValueChanged make the two-way binding, and InputBase needs ValueExpression to
        // find the field in the EditContext for validation.
        __builder.AddComponentParameter(__seq3, "Value", __arg3);
        __builder.AddComponentParameter(__seq4, "ValueChanged", __arg4);
        __builder.AddComponentParameter(__seq5, "ValueExpression", __arg5);
        // This call closes the frame opened above; every OpenComponent needs a matching close, or
        // later frames nest inside this component.
        __builder.CloseComponent();
        }
        /// <summary>
        /// Performs the same steps as CreateInputNumber_0.
        /// </summary>
        public static void CreateInputNumber_1<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Object? __arg0, int __seq1, global::System.Object? __arg1, int __seq2, global::System.Object? __arg2, int __seq3, TValue? __arg3, int __seq4, global::Microsoft.AspNetCore.Components.EventCallback<TValue?> __arg4, int __seq5, global::System.Linq.Expressions.Expression<global::System.Func<TValue?>> __arg5)
        {
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.InputNumber<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "id", __arg0);
        __builder.AddComponentParameter(__seq1, "class", __arg1);
        __builder.AddComponentParameter(__seq2, "disabled", __arg2);
        __builder.AddComponentParameter(__seq3, "Value", __arg3);
        __builder.AddComponentParameter(__seq4, "ValueChanged", __arg4);
        __builder.AddComponentParameter(__seq5, "ValueExpression", __arg5);
        __builder.CloseComponent();
        }
    }
}
