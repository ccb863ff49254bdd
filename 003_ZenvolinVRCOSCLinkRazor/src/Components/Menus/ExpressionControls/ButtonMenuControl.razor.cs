namespace Zenvolin.VRC.OSCLink.Razor.Components.Menus.ExpressionControls;

using Microsoft.AspNetCore.Components;
using Zenvolin.VRC.OSCLink.Unity;
using System.Threading.Tasks;

/// <summary>
/// Default implementation for a <see cref="IMenuControl"/> of type <see cref="MenuControlType.Button"/> or <see cref="MenuControlType.Toggle"/>.
/// </summary>
public partial class ButtonMenuControl : MenuControlView<IMenuControl>
{
    /// <inheritdoc/>
    protected override string? ActionIcon => IsToggle ? Assets["_content/Zenvolin.VRC.OSCLink.Razor/img/vrc3/BSX_GM_Toggle.png"] : null;

    /// <inheritdoc/>
    protected override RenderFragment? Overlay => builder => {
        builder.OpenElement(0, "img");
        builder.AddAttribute(1, "class", $"menu-control-icon no-select menu-control-toggle-spinner {SpinnerCss}");
        builder.AddAttribute(2, "src", SpinnerImg);
        builder.AddAttribute(3, "alt");
        builder.CloseElement();
    };

    /// <summary>
    /// Whether this should act as a toggle button. If set to <c>false</c>, we treat the state as momentary.
    /// </summary>
    [Parameter]
    public virtual bool IsToggle { get; set; }

    /// <summary>
    /// For toggles this is on or off; for momentary buttons it is true only while pressed.
    /// </summary>
    [Parameter]
    public bool Value { get; set; }

    /// <inheritdoc/>
    [Parameter]
    public EventCallback<bool> ValueChanged { get; set; }

    /// <summary>
    /// The running-parameter spinner shows only while Value is true.
    /// </summary>
    private string SpinnerCss => Value ? "" : "invisible";
    private string SpinnerImg => Assets["_content/Zenvolin.VRC.OSCLink.Razor/img/vrc3/BSX_GM_Running_Param.png"];

    /// <inheritdoc/>
    protected override async Task ControlClicked()
    {
        // Momentary buttons ignore clicks and are driven by pointer down and up instead.
        if (!IsToggle)
            return;
        Value = !Value;
        // The hook runs before the parent callback, so overrides see the new state first.
        await OnValueChanged();
        await ValueChanged.InvokeAsync(Value);
    }

    /// <inheritdoc/>
    protected override async Task OnPointerDown()
    {
        if (IsToggle)
            return;
        // The pointer going down starts the momentary press.
        Value = true;
        await OnValueChanged();
        await ValueChanged.InvokeAsync(Value);
    }

    /// <inheritdoc/>
    protected override async Task OnPointerUp()
    {
        if (IsToggle)
            return;
        // Releasing the pointer always ends the press with false.
        Value = false;
        await OnValueChanged();
        await ValueChanged.InvokeAsync(Value);
    }

    /// <inheritdoc cref="ValueChanged"/>
    protected virtual Task OnValueChanged()
    {
        return Task.CompletedTask;
    }
}
