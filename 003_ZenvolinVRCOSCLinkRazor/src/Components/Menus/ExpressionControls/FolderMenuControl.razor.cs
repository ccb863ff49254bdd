namespace Zenvolin.VRC.OSCLink.Razor.Components.Menus.ExpressionControls;

using Microsoft.AspNetCore.Components;
using Zenvolin.VRC.OSCLink.Unity;
using System.Threading.Tasks;

/// <summary>
/// Default implementation for <see cref="IMenuControl"/> of type <see cref="MenuControlType.SubMenu"/>.
/// </summary>
public partial class FolderMenuControl : MenuControlView<IMenuFolderControl>
{
    /// <summary>
    /// The submenu to open when clicking (the menu folder).
    /// </summary>
    [Parameter]
    public string? SubMenu { get; set; }

    /// <inheritdoc/>
    protected override string? ActionIcon => Assets["_content/Zenvolin.VRC.OSCLink.Razor/img/vrc3/BSX_GM_Option.png"];

    /// <inheritdoc/>
    protected override Task ControlClicked()
    {
        // Without a cascaded view or a control nothing opens. SubMenu may still be null and is
        // passed as given.
        if (View is null || Control is null)
            return Task.CompletedTask;

        View.OpenMenu(SubMenu, Control);
        return Task.CompletedTask;
    }
}
