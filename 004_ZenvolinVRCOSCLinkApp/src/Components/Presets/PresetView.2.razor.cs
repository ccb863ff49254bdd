/*
 * Renders one preset as a flex row: an optional Apply button, an editable name box and, when
 * interactive, an overwrite button and a popover menu for sharing and deleting. Each control
 * reports back to the parent through its EventCallback and passes the same Preset instance. Name
 * edits change Preset.Name in place before Changed is raised. Sharing wraps the preset in a
 * one-element PresetShareData and picks the clipboard, system share or file path by ShareType; the
 * clipboard and file paths use the injected ToastService.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Zenvolin.VRC.OSCLink.App.Data.Presets;
using Zenvolin.VRC.OSCLink.App.Services.Presets;
using Zenvolin.VRC.OSCLink.Razor.Components;
using Zenvolin.VRC.OSCLink.Razor.Components.Popovers;
using Zenvolin.VRC.OSCLink.Razor.Extensions;
using Zenvolin.VRC.OSCLink.Razor.Services.Js;

namespace Zenvolin.VRC.OSCLink.App.Components.Presets;

public class PresetView : ComponentBase
{
    /// <summary>
    /// Selects which PresetShareData method OnSharePreset calls.
    /// </summary>
    private enum ShareType
    {
        Clipboard,
        Share,
        File
    }
    
    [EditorRequired]
    [Parameter]
    public Preset Preset { get; set; } = null!;
    
    /// <summary>
    /// When false, the Apply button, the overwrite button and the actions menu are left out, and
    /// the name box is disabled.
    /// </summary>
    [Parameter]
    public bool Interactive { get; set; } = true;
    
    [Parameter]
    public EventCallback<Preset> Apply { get; set; }
    
    [Parameter]
    public EventCallback<Preset> Changed { get; set; }
    
    [Parameter]
    public EventCallback<Preset> Overwrite { get; set; }
    
    [Parameter]
    public EventCallback<Preset> Delete { get; set; }
    
    [Parameter(CaptureUnmatchedValues = true)]
    public IDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// The name box is read-only unless the view is interactive and a parent listens for Changed.
    /// Without a listener, edits would change Preset.Name and no one would be told.
    /// </summary>
    private bool Disabled => !Interactive || !Changed.HasDelegate;
    
    /// <summary>
    /// Passes the captured attributes and the default "d-flex gap-2" to GetCssClass to get the
    /// class of the root div.
    /// </summary>
    private string? CssClass => AdditionalAttributes.GetCssClass("d-flex gap-2");

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Renders nothing until Preset is set. Despite the null! operator, this is a plain null
        // check.
        if (Preset == null!)
            return;

        // Each sequence number is fixed to its place in the source so the renderer can match
        // elements across renders. Keep each number unique and unchanged for its call site.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CssClass);

        // Apply is shown only when the view is interactive and a handler is bound.
        if (Interactive && Apply.HasDelegate)
        {
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "class", "btn btn-primary");
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Apply.InvokeAsync(Preset)));
            builder.AddContent(5, "Apply");
            builder.CloseElement();
        }

        builder.OpenComponent<InputText2>(6);
        builder.AddComponentParameter(7, "class", "form-control");
        builder.AddComponentParameter(8, "OnKeyPress", false);
        builder.AddComponentParameter(9, "disabled", Disabled);
        builder.AddComponentParameter(10, "Value", Preset.Name);
        // Stores the new name on the shared Preset before notifying, so the Changed handler
        // already sees the updated name.
        builder.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<string>(this, async value =>
        {
            Preset.Name = value;
            await Changed.InvokeAsync(Preset);
        }));
        // Value, ValueChanged and this expression are the same set that Blazor's two-way binding
        // passes to an input component.
        builder.AddComponentParameter(12, "ValueExpression", (Expression<Func<string>>)(() => Preset.Name));
        builder.CloseComponent();

        if (Interactive)
        {
            if (Overwrite.HasDelegate)
            {
                builder.OpenElement(13, "button");
                builder.AddAttribute(14, "class", "btn btn-primary align-content-center");
                builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Overwrite.InvokeAsync(Preset)));
                builder.AddMarkupContent(16, "<i class=\"oi oi-data-transfer-download\"></i>");
                builder.CloseElement();
            }

            builder.OpenComponent<MoreActions>(17);
            // The menu content is built in its own fragment builder. Its sequence numbers are
            // scoped to that fragment.
            builder.AddAttribute(18, "ChildContent", (RenderFragment)(actions =>
            {
                actions.OpenComponent<PopoverHeader>(19);
                actions.AddAttribute(20, "ChildContent", (RenderFragment)(header => header.AddContent(21, "Sharing")));
                actions.CloseComponent();

                // Share, Save to file and Copy to clipboard each call OnSharePreset with a
                // different ShareType.
                actions.OpenComponent<PopoverAction>(23);
                actions.AddComponentParameter(24, "Icon", "oi oi-share-boxed");
                actions.AddComponentParameter(25, "Action", EventCallback.Factory.Create(this, () => OnSharePreset(ShareType.Share)));
                actions.AddAttribute(26, "ChildContent", (RenderFragment)(content => content.AddContent(27, "Share")));
                actions.CloseComponent();

                actions.OpenComponent<PopoverAction>(29);
                actions.AddComponentParameter(30, "Icon", "oi oi-file");
                actions.AddComponentParameter(31, "Action", EventCallback.Factory.Create(this, () => OnSharePreset(ShareType.File)));
                actions.AddAttribute(32, "ChildContent", (RenderFragment)(content => content.AddContent(33, "Save to file")));
                actions.CloseComponent();

                actions.OpenComponent<PopoverAction>(35);
                actions.AddComponentParameter(36, "Icon", "oi oi-clipboard");
                actions.AddComponentParameter(37, "Action", EventCallback.Factory.Create(this, () => OnSharePreset(ShareType.Clipboard)));
                actions.AddAttribute(38, "ChildContent", (RenderFragment)(content => content.AddContent(39, "Copy to clipboard")));
                actions.CloseComponent();

                // The divider and the red Delete entry are added only when a Delete handler is
                // bound.
                if (Delete.HasDelegate)
                {
                    actions.OpenComponent<PopoverDivider>(40);
                    actions.CloseComponent();

                    actions.OpenComponent<PopoverAction>(42);
                    actions.AddComponentParameter(43, "Class", "text-danger");
                    actions.AddComponentParameter(44, "Icon", "oi oi-trash");
                    actions.AddComponentParameter(45, "Action", EventCallback.Factory.Create(this, () => Delete.InvokeAsync(Preset)));
                    actions.AddAttribute(46, "ChildContent", (RenderFragment)(content => content.AddContent(47, "Delete")));
                    actions.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Returns early when Preset is null. Otherwise it awaits the chosen share path. Only the Share
    /// path does not take Toasts.
    /// </summary>
    private async Task OnSharePreset(ShareType type)
    {
        if (Preset == null!)
            return;
        
        // The collection expression wraps this single preset as a one-item list.
        PresetShareData preset = new PresetShareData([Preset]);

        switch (type)
        {
            case ShareType.Clipboard:
                await preset.ShareToClipboard(Toasts);
                break;
            case ShareType.Share:
                await preset.ShareJson();
                break;
            case ShareType.File:
                await preset.ShareToFile(Toasts);
                break;
        }
    }

    /// <summary>
    /// Supplied by dependency injection. It is used only by the clipboard and file share paths.
    /// </summary>
    [Inject]
    private ToastService Toasts { get; set; } = null!;
}
