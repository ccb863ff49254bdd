/*
 * Renders a boolean field as a checkbox styled as a switch, inside FieldBase's label and
 * validation layout, with its checked state bound both ways to CurrentValue.
 */
using Microsoft.AspNetCore.Components;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Fields
{
    public class ToggleField : FieldBase<bool>
    {
        protected override string Classes => "form-check form-switch";

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Wraps the base layout as a render fragment; the base then calls BuildInputRenderTree
            // below to add the checkbox.
            __builder.AddContent(0, base.BuildRenderTree);
        }

        protected override void BuildInputRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(1, "input");
            __builder.AddAttribute(2, "class", "form-check-input");
            __builder.AddAttribute(3, "type", "checkbox");
            __builder.AddAttribute(4, "role", "switch");
            __builder.AddAttribute(5, "id", Id);
            __builder.AddAttribute(6, "checked", Microsoft.AspNetCore.Components.BindConverter.FormatValue(CurrentValue));
            __builder.AddAttribute(7, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => CurrentValue = __value, CurrentValue));
            // Tells the renderer that the onchange binder updates the checked attribute, so the
            // rendered state stays in step with CurrentValue.
            __builder.SetUpdatesAttributeName("checked");
            __builder.CloseElement();
        }
    }
}
