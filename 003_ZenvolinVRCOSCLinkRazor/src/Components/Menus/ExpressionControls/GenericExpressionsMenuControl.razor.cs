/*
 * Links a MenuControl to live state from the state hub. It subscribes to property updates in
 * OnInitialized and unsubscribes in Dispose. OnParametersSet collects the control's OSC addresses
 * and reads their current values into the bool, float and vector fields. Updates for those
 * addresses cause a re-read and a re-render unless the editor is open. Edits are written back
 * through the helper.
 */
namespace Zenvolin.VRC.OSCLink.Razor.Components.Menus.ExpressionControls;

using Microsoft.AspNetCore.Components;
using Zenvolin.Utilities;
using Zenvolin.VRC.OSCLink.Razor.Services;
using Zenvolin.VRC.OSCLink.Shared;
using Zenvolin.VRC.OSCLink.Unity;
using System.Drawing;
using System.Numerics;
using System.Threading.Tasks;

/// <summary>
/// Generic implementation of an Expressions menu control, with writing and reading logic.
/// </summary>
public partial class GenericExpressionsMenuControl : ComponentBase, IDisposable
{
    /// <summary>
    /// Addresses this control listens to; updates for any other path are ignored.
    /// </summary>
    private HashSet<string> oscProperties = [ ];
    /// <summary>
    /// While the editor is open, incoming updates are dropped so they do not overwrite values being
    /// edited.
    /// </summary>
    private bool isEditorOpen;

    private bool boolValue;
    private float floatValue;
    private Vector2 vector2Value;

    /// <inheritdoc/>
    [Parameter, EditorRequired]
    public MenuControl? Control { get; set; }

    /// <inheritdoc/>
    [CascadingParameter]
    public MenuView? View { get; set; }

    private string? Icon
    {
        get {
            var res = View?.Menu?.GetResource(Control?.Icon);
            if (res is null)
                return null;
            // Embeds the resource as a data URI, so no separate request is needed for the icon.
            return $"data:{res.MimeType};base64,{res.Data}";
        }
    }

    /// <inheritdoc/>
    protected override void OnInitialized()
    {
        StateClient.StatePropertyUpdated += OnPropertyUpdated;
    }

    /// <inheritdoc/>
    protected override void OnParametersSet()
    {
        if (Control is null)
            return;

        // Puts the main parameter first, drops null entries and removes duplicate addresses.
        oscProperties = Control.SubParameters.EmptyIfNull()
            .Prepend(Control.Parameter)
            .WhereNotNull()
            .Select(StatePropertyExtensions.ParameterToAddress)
            .ToHashSet();

        ReadState();
    }

    private void OnPropertyUpdated(StatePropertyUpdateModel model, StatePropertyUpdateType _)
    {
        if (isEditorOpen)
            return;

        if (!oscProperties.Contains(model.Path))
            return;

        if (!ReadState())
            return;

        // The event may arrive outside the component's dispatcher, so the re-render goes through
        // InvokeAsync.
        InvokeAsync(StateHasChanged);
    }

    private bool ReadState()
    {
        return Helper.TryRead(Control, ref boolValue, ref floatValue, ref vector2Value);
    }

    private async Task OnEditorOpened(bool state)
    {
        isEditorOpen = state;

        // The bool parameter mirrors the editor state, so opening writes true and closing writes
        // false.
        boolValue = state;
        await Helper.WriteAsync(boolValue, Control);
    }

    async Task OnBoolChanged()
    {
        await Helper.WriteAsync(boolValue, Control);
    }

    async Task OnFloatChanged()
    {
        await Helper.WriteAsync(floatValue, Control);
    }

    async Task OnVector2Changed()
    {
        await Helper.WriteAsync(vector2Value, Control);
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        // Removes the handler so the hub stops calling into a disposed component.
        StateClient.StatePropertyUpdated -= OnPropertyUpdated;
    }

    [Inject]
    private ExpressionsParameterHelper Helper { get; set; } = default!;

    [Inject]
    private StateHubClient StateClient { get; set; } = default!;
}
