/*
 * Text input built on InputText that writes the bound value either on every keystroke or on
 * change, with optional debouncing. Typed text is held in a private buffer. The buffer is
 * refreshed from the bound value whenever parameters are set. It is written back either directly
 * or through a debounced setter.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Zenvolin.Utilities;

namespace Zenvolin.VRC.OSCLink.Razor.Components;

public class InputText2 : InputText
{
    private string? _value;
    private Action<string>? setter;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The two modes use separate sequence ranges (0–5 and 6–11). Because of this, switching
        // OnKeyPress makes the renderer replace the input rather than patch its event attribute.
        if (OnKeyPress)
            RenderInput(builder, 0, "oninput");
        else
            RenderInput(builder, 6, "onchange");
    }

    private void RenderInput(RenderTreeBuilder builder, int seq, string eventName)
    {
        builder.OpenElement(seq, "input");
        builder.AddAttribute(seq + 1, "type", "text");
        builder.AddMultipleAttributes(seq + 2, AdditionalAttributes);
        builder.AddAttribute(seq + 3, "class", CssClass);
        builder.AddAttribute(seq + 4, "value", BindConverter.FormatValue(_value));
        builder.AddAttribute(seq + 5, eventName, EventCallback.Factory.CreateBinder(this, (string? value) =>
        {
            _value = value;
            SetValue();
        }, _value));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
    }

    [Parameter] public bool OnKeyPress { get; set; }
    [Parameter] public int? DebounceMs { get; set; }

    protected override void OnParametersSet()
    {
        _value = CurrentValueAsString;

        if (DebounceMs is null) return;

        setter = value => InvokeAsync(() => { CurrentValueAsString = value; });
        setter = setter.Debounce(DebounceMs.Value);
    }

    private void SetValue()
    {
        // Debouncing only applies in keystroke mode. If DebounceMs is set without OnKeyPress, a
        // setter is built but unused, and each change is written directly.
        if (OnKeyPress && setter is not null)
        {
            setter(_value!);
            return;
        }

        CurrentValueAsString = _value;
    }
}
