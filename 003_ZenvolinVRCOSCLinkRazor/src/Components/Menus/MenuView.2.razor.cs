/*
 * Keeps a stack of opened submenus and renders the top one's controls under a breadcrumb trail
 * rooted at the avatar name. The stack is saved to session storage as a list of ids on each push
 * or pop, and it is rebuilt from that list on the first render. While the session is joined, every
 * open frame whose folder is a MenuControl has true written to its parameter, and frames that are
 * left get false. The view cascades itself so that child controls can reach the model and this
 * view.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Zenvolin.Utilities;
using Zenvolin.VRC.OSCLink.Unity;
using Zenvolin.VRC.OSCLink.Razor.Services;
using Microsoft.AspNetCore.Components.Web;
using Zenvolin.VRC.OSCLink.Razor.Components.Breadcrumbs;
using Zenvolin.VRC.OSCLink.Razor.Components.Menus.ExpressionControls;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Menus;

/// <summary>
/// Renders the menu UI based on the <see cref="MenuViewModel"/> model.
/// </summary>
public class MenuView
    : ComponentBase, IDisposable
{
    /// <summary>
    /// The current <see cref="MenuViewModel"/>.
    /// </summary>
    [Parameter, EditorRequired]
    public MenuViewModel? Menu { get; set; }

    [Inject]
    private SessionStorage Storage { get; set; } = null!;

    [Inject]
    private ExpressionsParameterHelper Helper { get; set; } = null!;

    [Inject]
    private StateHubClient StateClient { get; set; } = null!;

    public string AvatarName => StateClient.Session?.State.AvatarName
                                ?? "Avatar";

    /// <summary>
    /// The top frame is the open submenu, and an empty stack shows the root. Each frame keeps the
    /// folder control that opened it, which is used for breadcrumb labels and parameter writes.
    /// </summary>
    private Stack<MenuStackFrame> history = [];

    /// <summary>
    /// Holds ids newest first, because a Stack enumerates from the top: opening A and then B stores
    /// ["B", "A"].
    /// </summary>
    private StorageValue<List<string>> historyStorage = new StorageValue<List<string>>("menu_history", []);
    
    private bool HasHistory => history.Count > 0;

    /// <summary>
    /// The <see cref="IMenu"/> model for the active menu.
    /// </summary>
    private IMenu CurrentMenu
    {
        get
        {
            // An id the model no longer knows also falls back to the root.
            if (!history.TryPeek(out var frame))
                return Menu.Root;
            
            return Menu.GetMenu(frame.Id) ?? Menu.Root;
        }
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Menu == null)
            return;

        builder.OpenComponent<CascadingValue<MenuView>>(0);
        builder.AddComponentParameter(1, "Value", this);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)RenderMenu);
        builder.CloseComponent();
    }

    private void RenderMenu(RenderTreeBuilder builder)
    {
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "menu");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "menu-back gap-1");
        builder.OpenComponent<Breadcrumbs.Breadcrumbs>(7);
        builder.AddComponentParameter(8, "Class", "border-top border-bottom justify-content-center");
        builder.AddComponentParameter(9, "ChildContent", (RenderFragment)RenderBreadcrumbs);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "menu-controls");
        builder.AddAttribute(23, "style", $"--count: {CurrentMenu.Controls?.Count ?? 0}");

        // Controls of any other type are skipped, though the --count style above still counts
        // them.
        foreach (var control in CurrentMenu.Controls.EmptyIfNull())
        {
            switch (control)
            {
                case BuiltinMenuControl builtin:
                    builder.AddContent(24, builtin.RenderFragment);
                    break;

                case FolderMenuControlModel folder:
                    builder.OpenComponent<FolderMenuControl>(25);
                    builder.AddComponentParameter(26, "Control", (IMenuFolderControl)folder);
                    builder.AddComponentParameter(27, "SubMenu", folder.SubMenu);
                    // Keying by the control instance lets the renderer keep one component per
                    // control as the list changes.
                    builder.SetKey(control);
                    builder.CloseComponent();
                    break;

                case MenuControl menuControl:
                    builder.OpenComponent<GenericExpressionsMenuControl>(28);
                    builder.AddComponentParameter(29, "Control", menuControl);
                    builder.SetKey(control);
                    builder.CloseComponent();
                    break;
            }
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderBreadcrumbs(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Breadcrumb>(10);
        builder.CloseComponent();

        builder.OpenElement(12, "li");
        // The avatar crumb is the root, and clicking it pops every frame.
        builder.AddAttribute(13, "class", "breadcrumb-item " + (HasHistory ? "link" : "active"));
        builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Pop(history.Count)));
        builder.AddContent(15, AvatarName);
        builder.CloseElement();

        var index = 0;
        foreach (var frame in history.Reverse())
        {
            // Crumbs run oldest first. Clicking position pos pops Count - pos frames so that frame
            // becomes the top. With three frames, the second crumb pops one frame, and the last
            // crumb pops none, so Pop does nothing.
            var isLast = ++index == history.Count;
            var pos = index;

            builder.OpenElement(16, "li");
            builder.AddAttribute(17, "class", "breadcrumb-item " + (isLast ? "active" : "link"));
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Pop(history.Count - pos)));
            builder.AddContent(19, frame.Control is null
                ? new MarkupString(frame.Id)
                : frame.Control.GetName());
            builder.CloseElement();
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            historyStorage = await Storage.Value(historyStorage, _ => { });
            if (Menu == null)
                return;

            // If any stored id is unknown to the current menu, the whole saved path is ignored and
            // the root stays open.
            if (!historyStorage.Value.All(Menu.HasMenu))
                return;

            // The stored list is newest first, so it is reversed and pushed oldest first, which
            // leaves the newest on top: ["B", "A"] becomes A then B, with B on top. Each id is
            // looked up as a control whose SubMenu becomes the frame id. The first failed lookup
            // drops that frame and every deeper one.
            var destination = historyStorage.Value
                .AsEnumerable()
                .Reverse()
                .Select(Menu.GetMenuControl)
                .TakeWhile(x => x is not null)
                .Select(x => new MenuStackFrame(x.SubMenu, x));
            
            history = new Stack<MenuStackFrame>(destination!);
            
            // Synchronize history state for new clients
            StateHasChanged();
            SyncHistoryParams();
        }
    }

    /// <summary>
    /// Writes a <see cref="MenuControl"/>s value to each <see cref="MenuControl"/>'s
    /// <see cref="MenuControl.Parameter"/> based on whether or not the control is included in the menu <see cref="history"/>.
    /// </summary>
    private async void SyncHistoryParams()
    {
        // Without a joined session there are no parameters to write, so navigation stays local.
        if (!StateClient.Joined)
            return;

        // Writes true for every open frame, not just the newest, one write at a time from the top
        // of the stack. The frames are copied first, as the history may change during a write.
        foreach (var control in history.Select(x => x.Control).OfType<MenuControl>().ToList())
        {
            await Helper.WriteAsync(true, control);
        }
    }
    /// <summary>
    /// Writes a <c>0</c> (using <see cref="ExpressionsParameterHelper"/>) for each
    /// <see cref="MenuControl"/>'s <see cref="MenuControl.Parameter"/>.
    /// </summary>
    private void UnsyncHistoryParams()
    {
        if (!StateClient.Joined)
            return;

        // Runs on dispose so that the folders still open do not keep their parameters set after
        // the view is gone.
        history.ForEach(UnSyncFrame);
    }

    private void UnSyncFrame(MenuStackFrame frame)
    {
        if (!StateClient.Joined)
            return;

        // Frames whose folder is not a MenuControl, including restored frames that have no
        // control, have no parameter to clear.
        if (frame.Control is not MenuControl ctrl)
            return;
        
        // We likely don't want to await here
        _ = Helper.WriteAsync(false, ctrl);
    }

    public void OpenMenu(string id, IMenuFolderControl control)
    {
        // Unknown ids are ignored, so each pushed frame names a menu that existed when it was
        // opened.
        if (Menu == null || !Menu.HasMenu(id))
            return;

        history.Push(new MenuStackFrame(id, control));
        UpdateHistoryStorage();
        StateHasChanged();
        SyncHistoryParams();
    }

    public void Back()
    {
        if (!history.TryPop(out var control))
            return;
        
        UpdateHistoryStorage();
        StateHasChanged();
        // Only the popped frame gets false. The frames that remain are written true again by the
        // sync that follows.
        UnSyncFrame(control);
        SyncHistoryParams();
    }

    public void Pop(int count)
    {
        var popped = false;
        // The loop stops once the stack is empty, so a count larger than the history simply
        // returns to the root; a count of zero or less pops nothing.
        for (var i = 0; i < count; ++i)
        {
            if (!history.TryPop(out var controls))
                break;

            popped = true;
            UnSyncFrame(controls);
        }

        // With nothing popped, storage and parameters are left untouched.
        if (!popped)
            return;
        UpdateHistoryStorage();
        SyncHistoryParams();
    }

    private void UpdateHistoryStorage()
    {
        // Rebuilt as a new list in stack order, newest id first, which is the order the restore on
        // first render expects.
        historyStorage.Value = history.Select(x => x.Id).ToList();
    }

    public void Dispose()
    {
        UnsyncHistoryParams();
    }

    /// <summary>
    /// Represents a frame in the menu navigation history.
    /// </summary>
    /// <param name="Id">The ID of the submenu that was opened.</param>
    /// <param name="Control">The control that was used to open the submenu.</param>
    private readonly record struct MenuStackFrame(string Id, IMenuFolderControl? Control);
}
