/*
 * Shows a gear button that opens a modal for one entry of Model.Settings. The open entry is
 * tracked by settingsId, where null hides the modal, and that id is two-way bound to a QueryParam
 * component. Open and Close only change the id, and the Settings getter resolves the entry from
 * it. The body renders the current Panels type and cascades this view, so the panel can read and
 * write Settings through it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Linq.Expressions;
using Zenvolin.VRC.OSCLink.Razor.Components;
using Zenvolin.VRC.OSCLink.Razor.Extensions;
using Zenvolin.VRC.OSCLink.Razor.Components.Modals;
using System.Diagnostics.CodeAnalysis;
using Zenvolin.VRC.OSCLink.App.Data.Presets;

namespace Zenvolin.VRC.OSCLink.App.Components.Presets.Settings;
public partial class PresetSettingsView : ComponentBase
{
    /// <summary>
    /// Must be supplied: Open() and the Settings getter both read Model.Settings, and the label
    /// reads Model.AvatarName.
    /// </summary>
    [Parameter, EditorRequired] public PresetsViewModel Model { get; set; }
    /// <summary>
    /// Assigning an entry caches it and opens the modal on its Id. Assigning null keeps the cached
    /// entry and reopens on it, so the modal closes only if nothing was cached.
    /// </summary>
    public PresetSettings Settings
    {
        // Reads the cached entry currentSettings, refreshed from Model.Settings when its id no longer
        // matches settingsId.
        get => ChangeDetection.GetValue(ref currentSettings, x => x?.Id == settingsId, Model.Settings);
        [param: AllowNull] set => Open(currentSettings = value ?? currentSettings);
    }

    /// <summary>
    /// Category name wins, then avatar, then global. An entry with no Category but an Avatar gives
    /// "Settings for " plus Model.AvatarName, read from the model rather than the entry.
    /// </summary>
    public string GetSettingsLabel(PresetSettings settings)
    {
        return settings.Category?.Name ?? (settings.Avatar != null ? $"Settings for {Model.AvatarName}" : "Global settings");
    }

    public void Close() => Open(null);
    /// <summary>
    /// Opens on the first entry of Model.Settings, and First throws if that list is empty.
    /// </summary>
    public void Open() => Open(Model.Settings.First());
    /// <summary>
    /// Only the id is stored; StateHasChanged re-renders so the modal's Show flag follows it.
    /// </summary>
    public void Open(PresetSettings settings)
    {
        settingsId = settings?.Id;
        StateHasChanged();
    }

    /// <summary>
    /// Index into Panels for the header label and the body. With one panel it stays 0, and it must
    /// stay below Panels.Length.
    /// </summary>
    private int settingsTab = 0;
    private int? settingsId;
    private PresetSettings currentSettings;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", "btn btn-sm");
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(Open)));
        builder.AddAttribute(3, "b-3garagv48m");
        builder.AddMarkupContent(4, "<i class=\"bi bi-gear-fill\" b-3garagv48m></i>");
        builder.CloseElement();
        builder.AddMarkupContent(5, "\r\n\r\n");

        // The callback's receiver is this component, so after it writes settingsId Blazor
        // re-renders this view and the modal opens or closes.
        builder.OpenComponent<QueryParam<int?>>(6);
        builder.AddComponentParameter(7, "Value", settingsId);
        builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => settingsId = value));
        builder.AddComponentParameter(9, "ValueExpression", (Expression<Func<int?>>)(() => settingsId));
        builder.CloseComponent();
        builder.AddMarkupContent(10, "\r\n");

        builder.OpenComponent<Modal>(11);
        builder.AddComponentParameter(12, "Show", settingsId.HasValue);
        builder.AddComponentParameter(13, "class", "modal-scrollable-body");
        builder.AddComponentParameter(14, "Width", "50rem");
        builder.AddComponentParameter(15, "Padding", "0");
        builder.AddComponentParameter(16, "HeaderPadding", "0.75rem");
        builder.AddAttribute(17, "ChildContent", (RenderFragment<Modal>)(modal => content =>
        {
            content.OpenElement(18, "div");
            content.AddAttribute(19, "class", "d-flex flex-row overflow-hidden");
            content.AddAttribute(20, "b-3garagv48m");
            content.OpenElement(21, "div");
            content.AddAttribute(22, "class", "d-flex flex-column w-100 px-4 overflow-y-auto");
            content.AddAttribute(23, "b-3garagv48m");

            content.OpenElement(24, "div");
            content.AddAttribute(25, "class", "modal-header");
            content.AddAttribute(26, "b-3garagv48m");
            content.OpenElement(27, "h6");
            content.AddAttribute(28, "class", "modal-title w-100 text-center");
            content.AddAttribute(29, "b-3garagv48m");
            content.OpenElement(30, "b");
            content.AddAttribute(31, "b-3garagv48m");
            content.AddContent(32, GetSettingsLabel(Settings));
            content.AddContent(33, ": ");
            content.AddContent(34, Panels[settingsTab].label);
            content.CloseElement();
            content.CloseElement();
            content.AddMarkupContent(35, "\r\n                ");
            content.OpenElement(36, "button");
            content.AddAttribute(37, "type", "button");
            content.AddAttribute(38, "class", "btn-close");
            content.AddAttribute(39, "data-dismiss", "modal");
            content.AddAttribute(40, "aria-label", "Close");
            content.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(Close)));
            content.AddAttribute(42, "b-3garagv48m");
            content.CloseElement();
            content.CloseElement();
            content.AddMarkupContent(43, "\r\n\r\n            ");

            // IsFixed tells Blazor the cascaded instance never changes, so descendants get no
            // change notifications from it.
            content.OpenComponent<CascadingValue<PresetSettingsView>>(44);
            content.AddComponentParameter(45, "Value", this);
            content.AddComponentParameter(46, "IsFixed", true);
            content.AddComponentParameter(47, "ChildContent", (RenderFragment)(panel =>
            {
                panel.OpenComponent<DynamicComponent>(48);
                panel.AddComponentParameter(49, "Type", Panels[settingsTab].view);
                panel.CloseComponent();
            }));
            // Keying on the selected entry makes Blazor discard and rebuild the panel whenever a
            // different entry object is selected, so no panel state carries over.
            content.SetKey(Settings);
            content.CloseComponent();

            content.CloseElement();
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each tuple pairs the header label with the component type that DynamicComponent creates in
    /// the body.
    /// </summary>
    static readonly (string label, Type view)[] Panels =
    [
        ("Blacklist", typeof(PresetSettingsView_Blacklist)),
    ];
}
