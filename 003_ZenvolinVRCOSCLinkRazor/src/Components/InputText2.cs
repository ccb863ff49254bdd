/*
 * Extends the stock text input with a choice of update event and optional debouncing.
 * OnParametersSet copies the bound value into a local buffer and, when DebounceMs is set, builds a
 * debounced setter. The render tree wires either oninput or onchange to write into that buffer and
 * call SetValue. SetValue then pushes the buffer into CurrentValueAsString, either directly or
 * through the debounced setter.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Zenvolin.Utilities;
using static Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers;

// ReSharper disable once CheckNamespace
namespace Zenvolin.VRC.OSCLink.Razor.Components;

public class InputText2 : InputText
{
    /// <summary>
    /// Holds the text as typed, so the rendered value can follow keystrokes before the bound value
    /// changes.
    /// </summary>
    private string _value = null!;
    private Action<string> setter = null!;

    /// <summary>if <c>true</c> the value will be changed on each key press. Otherwise, the value will be changed when the input loses focus, e.g. <c>onchange</c>.</summary>
    [Parameter]
    public bool OnKeyPress { get; set; } = false;

    /// <summary>If not <c>null</c>, the value will be set after x number of milliseconds regardless of whether the input has lost focus or not.</summary>
    [Parameter]
    public int? DebounceMs { get; set; } = null;

    protected override void OnParametersSet()
    {
        this._value = this.CurrentValueAsString;

        if (this.DebounceMs is not { } debounce)
            return;

        // InvokeAsync makes the assignment run on the component's dispatcher, whichever thread
        // calls the setter.
        this.setter = str => InvokeAsync(() =>
        {
            this.CurrentValueAsString = str;
        });
        this.setter = this.setter.Debounce(debounce);
    }

    private void SetValue()
    {
        // The debounced setter is used only with OnKeyPress. In onchange mode a set DebounceMs has
        // no effect, and the value is committed at once.
        if (this.OnKeyPress && this.setter is not null)
        {
            this.setter(this._value);
            return;
        }

        this.CurrentValueAsString = this._value;
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The two branches differ only in the event name. Separate sequence numbers keep the
        // renderer from diffing one kind of input against the other when OnKeyPress changes.
        if (this.OnKeyPress)
        {
            __builder.OpenElement(0, "input");
            __builder.AddAttribute(1, "type", "text");
            __builder.AddMultipleAttributes(2, TypeCheck<IEnumerable<KeyValuePair<string, object>>>
                (AdditionalAttributes));
            __builder.AddAttribute(3, "class", CssClass);
            __builder.AddAttribute(4, "value", BindConverter.FormatValue(this._value));
            __builder.AddAttribute(5, "oninput", EventCallback.Factory.CreateBinder(this, __value =>
            {
                this._value = __value;
                return InvokeAsynchronousDelegate(SetValue);
            }, this._value));
            // Tells the renderer that this event updates the value attribute, so its copy of the
            // DOM value stays in step with what the user typed.
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();
            return;
        }

        __builder.OpenElement(6, "input");
        __builder.AddAttribute(7, "type", "text");
        __builder.AddMultipleAttributes(8, TypeCheck<IEnumerable<KeyValuePair<string, object>>>
            (AdditionalAttributes));
        __builder.AddAttribute(9, "class", CssClass);
        __builder.AddAttribute(10, "value", BindConverter.FormatValue(this._value));
        __builder.AddAttribute(11, "onchange", EventCallback.Factory.CreateBinder(this, __value =>
        {
            this._value = __value;
            return InvokeAsynchronousDelegate(SetValue);
        }, this._value));
        __builder.SetUpdatesAttributeName("value");
        __builder.CloseElement();
    }
}
