/*
 * Shows a preset category as a link to its page and lets the user rename it inline. Editing is
 * possible only when the view is interactive and a Changed handler is bound. The edit buffer is
 * filled from the category name, and committing writes it back, leaves editing mode and then
 * raises Changed with the updated category.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Zenvolin.VRC.OSCLink.App.Data.Presets;
using Zenvolin.VRC.OSCLink.Razor.Extensions;
using Zenvolin.VRC.OSCLink.Razor.Services.Js;

namespace Zenvolin.VRC.OSCLink.App.Components.Presets;

public partial class PresetCategoryView
{
    [EditorRequired]
    [Parameter]
    public required PresetCategory Category { get; set; }
    
    [Parameter]
    public PresetsViewModel? Model { get; set; }
    
    [Parameter]
    public bool Editing { get; set; } = false;
    
    /// <summary>
    /// Determines if the control should start in editing mode
    /// </summary>
    [Parameter]
    public bool EditingInitially { get; set; } = false;
    
    [Parameter]
    public bool Interactive { get; set; } = true;
    
    [Parameter]
    public EventCallback<PresetCategory> Changed { get; set; }
    
    [Parameter]
    public EventCallback<PresetCategory> Delete { get; set; }
    
    [Parameter(CaptureUnmatchedValues = true)]
    public IDictionary<string, object>? AdditionalAttributes { get; set; }
    
    /// <summary>
    /// Without a Changed handler a rename could not be reported, so the view is treated as
    /// disabled.
    /// </summary>
    private bool Disabled => !Interactive || !Changed.HasDelegate;
    private bool CanEdit => !Disabled;
    private bool IsEditing => Editing && CanEdit;

    private string? Href => Category is not null
        ? $"/presets/{Category.Id}"
        : null;
    
    private string CssClass => AdditionalAttributes.GetCssClass("preset-category");
    
    private string _editText = "";
    
    /// <summary>
    /// Refreshes the edit buffer from the category on each parameter update, but not while editing,
    /// so a parent re-render does not discard typed text.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (Editing || Category is null)
            return;
        _editText = Category.Name;
    }
    
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Edit mode starts only after the first render, so rootElement is bound before focus moves
        // to its input.
        if (!firstRender)
            return;
        if (!EditingInitially)
            return;
        await StartEditing();
    }

    private async Task StartEditing()
    {
        if (Category is null)
            return;
        _editText = Category.Name;
        Editing = true;
        StateHasChanged();
        await InvokeAsync(async () =>
        {
            await Js.FocusAndSelect(rootElement, "input");
        });
    }

    private void StopEditing()
    {
        Editing = false;
        StateHasChanged();
    }
    
    private async Task CommitChanges()
    {
        if (Category is null)
            return;
        // The category is changed in place before Changed fires, so the handler receives the
        // renamed object.
        Category.Name = _editText;
        StopEditing();
        await Changed.InvokeAsync(Category);
    }
    
    private async Task CommitOnEnter(KeyboardEventArgs e)
    {
        if (e.Key != "Enter")
            return;
        await CommitChanges();
    }
    
    [Inject]
    private JsHelpers Js { get; set; } = default!;
    
    [Inject]
    private ToastService Toasts { get; set; } = default!;
    
    ElementReference rootElement;
}
