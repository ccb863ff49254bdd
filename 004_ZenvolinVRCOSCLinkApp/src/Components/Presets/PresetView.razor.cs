/*
 * Renders one preset as a single flex row: an optional Apply button, an editable name field, an
 * optional overwrite button and a popover menu with sharing and delete actions. Each action is
 * emitted only when its callback has a delegate, so a parent turns on an action by binding it, and
 * Interactive set to false hides all of them. Name edits are written into the passed Preset
 * object, and then Changed is raised with that same instance. Sharing wraps the one preset in a
 * PresetShareData and sends it to the clipboard, the share route or a file.
 */
using System.Collections.Generic;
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
    /// Picks which PresetShareData export route OnSharePreset takes; each popover sharing action
    /// passes one of these values.
    /// </summary>
    private enum ShareType
    {
        Clipboard,
        Share,
        File
    }

    /// <summary>
    /// When this is null the component renders nothing and sharing does nothing, so parents may
    /// bind it before a preset is loaded.
    /// </summary>
    [EditorRequired] [Parameter] public Preset? Preset { get; set; }

    /// <summary>
    /// Defaults to true; when false, every action button and the popover are hidden, and the name
    /// field is disabled whatever Changed is bound to.
    /// </summary>
    [Parameter] public bool Interactive { get; set; } = true;
    [Parameter] public EventCallback<Preset> Apply { get; set; }
    [Parameter] public EventCallback<Preset> Changed { get; set; }
    [Parameter] public EventCallback<Preset> Overwrite { get; set; }
    [Parameter] public EventCallback<Preset> Delete { get; set; }
    /// <summary>
    /// Collects any attributes the caller sets that don't match a parameter; here they are only
    /// read through CssClass.
    /// </summary>
    [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }

    /// <summary>
    /// The name field stays read-only unless a parent listens to Changed, because an edit writes
    /// Preset.Name directly and would otherwise change the preset without anyone being told.
    /// </summary>
    private bool Disabled => !Interactive || !Changed.HasDelegate;
    /// <summary>
    /// Passes the base layout classes to the Class extension together with the captured attributes,
    /// so a caller can add styling to the row.
    /// </summary>
    private string CssClass => AdditionalAttributes.Class("d-flex gap-2");

    private async Task OnSharePreset(ShareType type)
    {
        if (Preset == null) return;
        
        // PresetShareData takes a collection, so the single preset is wrapped in a one-element
        // array.
        var data = new PresetShareData(new[] { Preset });
        switch (type)
        {
            case ShareType.Clipboard:
                await data.ShareToClipboard(Toasts);
                break;
            case ShareType.Share:
                // Unlike the clipboard and file routes, this route is given no ToastService.
                await data.ShareJson();
                break;
            case ShareType.File:
                await data.ShareToFile(Toasts);
                break;
        }
    }

    /// <summary>
    /// Filled in by dependency injection; the null-forgiving default only silences the nullable
    /// warning.
    /// </summary>
    [Inject] private ToastService Toasts { get; set; } = null!;

    /// <summary>
    /// Every sequence number is a fixed literal tied to its place in this method; Blazor's diffing
    /// relies on them staying the same across renders, so new markup needs fresh numbers, not
    /// renumbering.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Preset == null) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CssClass);
        // Apply appears only when the view is interactive and a parent has bound Apply.
        if (Interactive && Apply.HasDelegate)
        {
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "class", "btn btn-primary");
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Apply.InvokeAsync(Preset)));
            builder.AddMarkupContent(5, "\r\n            Apply\r\n        ");
            builder.CloseElement();
        }
        builder.OpenComponent<InputText2>(6);
        builder.AddComponentParameter(7, "class", "form-control");
        builder.AddComponentParameter(8, "OnKeyPress", false);
        builder.AddComponentParameter(9, "disabled", Disabled);
        builder.AddComponentParameter(10, "Value", Preset.Name);
        // The new name is stored on the shared Preset first, so Changed receives the
        // already-updated object.
        builder.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<string>(this, async value =>
        {
            Preset.Name = value;
            await Changed.InvokeAsync(Preset);
        }));
        // Gives the input the expression for the bound Name property, as Blazor input binding
        // expects alongside Value and ValueChanged.
        builder.AddComponentParameter(12, "ValueExpression", (Expression<Func<string>>) (() => Preset.Name));
        builder.CloseComponent();
        if (Interactive)
        {
            // The floppy-icon overwrite button appears only if Overwrite is bound.
            if (Overwrite.HasDelegate)
            {
                builder.OpenElement(13, "button");
                builder.AddAttribute(14, "class", "btn btn-primary align-content-center");
                builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Overwrite.InvokeAsync(Preset)));
                builder.AddMarkupContent(16, "<i class=\"bi bi-floppy2-fill\"></i>");
                builder.CloseElement();
            }
            // While interactive, the popover always shows the Sharing header and the three share
            // actions; only Delete depends on a bound callback.
            builder.OpenComponent<MoreActions>(17);
            builder.AddAttribute(18, "ChildContent", (RenderFragment) (builder2 =>
            {
                builder2.OpenComponent<PopoverHeader>(19);
                builder2.AddAttribute(20, "ChildContent", (RenderFragment) (builder3 => builder3.AddContent(21, "Sharing")));
                builder2.CloseComponent();
                builder2.AddMarkupContent(22, "\r\n            ");
                builder2.OpenComponent<PopoverAction>(23);
                builder2.AddComponentParameter(24, "Icon", "bi bi-share");
                builder2.AddComponentParameter(25, "Action", EventCallback.Factory.Create(this, () => OnSharePreset(ShareType.Share)));
                builder2.AddAttribute(26, "ChildContent", (RenderFragment) (builder3 => builder3.AddContent(27, "Share")));
                builder2.CloseComponent();
                builder2.AddMarkupContent(28, "\r\n            ");
                builder2.OpenComponent<PopoverAction>(29);
                builder2.AddComponentParameter(30, "Icon", "bi bi-filetype-json");
                builder2.AddComponentParameter(31, "Action", EventCallback.Factory.Create(this, () => OnSharePreset(ShareType.File)));
                builder2.AddAttribute(32, "ChildContent", (RenderFragment) (builder3 => builder3.AddContent(33, "Save to file")));
                builder2.CloseComponent();
                builder2.AddMarkupContent(34, "\r\n            ");
                builder2.OpenComponent<PopoverAction>(35);
                builder2.AddComponentParameter(36, "Icon", "bi bi-copy");
                builder2.AddComponentParameter(37, "Action", EventCallback.Factory.Create(this, () => OnSharePreset(ShareType.Clipboard)));
                builder2.AddAttribute(38, "ChildContent", (RenderFragment) (builder3 => builder3.AddContent(39, "Copy to clipboard")));
                builder2.CloseComponent();
                // Delete is added below a divider and styled as dangerous, and only when a parent
                // handles Delete.
                if (Delete.HasDelegate)
                {
                    builder2.OpenComponent<PopoverDivider>(40);
                    builder2.CloseComponent();
                    builder2.AddMarkupContent(41, "\r\n                ");
                    builder2.OpenComponent<PopoverAction>(42);
                    builder2.AddComponentParameter(43, "Class", "text-danger");
                    builder2.AddComponentParameter(44, "Icon", "bi bi-trash3-fill");
                    builder2.AddComponentParameter(45, "Action", EventCallback.Factory.Create(this, () => Delete.InvokeAsync(Preset)));
                    builder2.AddAttribute(46, "ChildContent", (RenderFragment) (builder3 => builder3.AddContent(47, "Delete")));
                    builder2.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }
}
