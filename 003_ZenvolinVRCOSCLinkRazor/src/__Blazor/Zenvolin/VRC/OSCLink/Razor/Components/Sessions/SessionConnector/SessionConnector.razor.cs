/*
 * Renders a ValidationMessage<TValue> whose type argument is inferred from the field expression
 * passed in, so the caller never names TValue.
 */
using System.Runtime.CompilerServices;

#pragma warning disable CS0436 // Type conflicts with imported type

namespace __Blazor.Zenvolin.VRC.OSCLink.Razor.Components.Sessions.SessionConnector
{
    file static class TypeInference
    {
        public static void CreateValidationMessage_0<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg0)
        {
        // The seq values place the component and its For parameter in the render tree; Blazor's
        // diffing matches frames by these positions.
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.ValidationMessage<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "For", __arg0);
        __builder.CloseComponent();
        }
    }
}
