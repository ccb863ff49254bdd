/*
 * Each helper adds one InputNumber<TValue> component to the builder, with TValue fixed by the
 * types of the value, callback and expression arguments, so the caller never has to name TValue.
 * The id, class and disabled arguments are typed as object, so any value passes through unchanged.
 * Every parameter is paired with its own sequence number. The DynamicallyAccessedMembers attribute
 * asks the trimmer to keep all members of TValue.
 */
namespace __Blazor.Zenvolin.VRC.OSCLink.Razor.Components.Sessions.StatePropertyEditView
{
    /// <summary>
    /// Type inference helpers for StatePropertyEditView.razor
    /// </summary>
    internal static class TypeInference
    {
        /// <summary>
        /// Explicitly typed overload of CreateInputNumber to assist in type inference.
        /// </summary>
        public static void CreateInputNumber_0<[global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMembers(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.All)] TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Object __arg0, int __seq1, global::System.Object __arg1, int __seq2, global::System.Object __arg2, int __seq3, TValue __arg3, int __seq4, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg4, int __seq5, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg5)
        {
            // seq identifies the component frame and __seq0 to __seq5 identify its parameters.
            // Each must stay constant across renders so that diffing matches old frames to new
            // ones.
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.InputNumber<TValue>>(seq);
            __builder.AddComponentParameter(__seq0, "id", __arg0);
            __builder.AddComponentParameter(__seq1, "class", __arg1);
            __builder.AddComponentParameter(__seq2, "disabled", __arg2);
            // Value, ValueChanged and ValueExpression together form the two-way binding.
            // InputNumber reads the bound field from ValueExpression and reports edits through
            // ValueChanged.
            __builder.AddComponentParameter(__seq3, "Value", __arg3);
            __builder.AddComponentParameter(__seq4, "ValueChanged", __arg4);
            __builder.AddComponentParameter(__seq5, "ValueExpression", __arg5);
            // Closes the frame opened above, so the builder's open and close calls stay balanced.
            __builder.CloseComponent();
        }

        /// <summary>
        /// Explicitly typed overload of CreateInputNumber to assist in type inference.
        /// </summary>
        public static void CreateInputNumber_1<[global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMembers(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.All)] TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Object __arg0, int __seq1, global::System.Object __arg1, int __seq2, global::System.Object __arg2, int __seq3, TValue __arg3, int __seq4, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg4, int __seq5, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg5)
        {
            // Mirrors CreateInputNumber_0 step for step, so equal arguments produce identical
            // frames.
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
