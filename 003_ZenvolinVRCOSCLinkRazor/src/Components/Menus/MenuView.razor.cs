/*
 * Keeps a stack of opened submenus as navigation history, persists their ids in session storage
 * under "menu_history", and restores them after the first render. Each frame pairs a submenu id
 * with the folder control that opened it. While the state client is joined, opening or restoring
 * writes true for every MenuControl frame, and popping writes false for each removed frame.
 * Rendering publishes this view as a cascading value, then draws breadcrumbs for the history and
 * the controls of the top menu.
 */
#nullable enable

namespace Zenvolin.VRC.OSCLink.Razor.Components.Menus
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Threading.Tasks;

    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;

    using Zenvolin.Utilities;
    using Zenvolin.VRC.OSCLink.Razor.Services;
    using Zenvolin.VRC.OSCLink.Unity;

    /// <summary>
    /// A component that renders a menu.
    /// </summary>
    public partial class MenuView : ComponentBase, IDisposable
    {
        [Inject]
        private SessionStorage Storage { get; set; } = null!;

        [Inject]
        private ExpressionsParameterHelper Helper { get; set; } = null!;

        [Inject]
        private StateHubClient StateClient { get; set; } = null!;

        /// <summary>
        /// Gets or sets the menu.
        /// </summary>
        [Parameter]
        [EditorRequired]
        public MenuViewModel? Menu { get; set; }

        /// <summary>
        /// Gets the name of the avatar.
        /// </summary>
        [SuppressMessage("Style", "IDE0049:Simplify Names", Justification = "<Pending>")]
        public string AvatarName => StateClient.Session?.State.AvatarName ?? "Avatar";

        private Stack<MenuStackFrame> history = new();
        private StorageValue<List<string>> historyStorage = new("menu_history", new List<string>());

        private bool HasHistory => history.Count > 0;

        private IMenu CurrentMenu
        {
            get
            {
                // Shows the top frame's menu, or the root when the history is empty or that id is
                // no longer found.
                return history.TryPeek(out var last)
                    ? Menu!.GetMenu(last.Id) ?? Menu.Root
                    : Menu!.Root;
            }
        }

        /// <inheritdoc/>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // History is restored only on the first render, from the value read through the
                // injected session storage.
                historyStorage = await Storage.Value(historyStorage, x => { });
                if (Menu is not { }) return;
                // If any stored id is not a known menu, nothing is restored and the view stays at
                // the root.
                if (!historyStorage.Value.All(Menu.HasMenu)) return;

                // Ids are stored top first, so reversing them pushes the oldest first. For
                // example, stored ["c","b","a"] becomes the stack a, b, c with c on top. Each id
                // is looked up as a control, the list stops at the first id with no control, and
                // the frame id comes from that control's SubMenu.
                var history = historyStorage.Value.AsEnumerable().Reverse()
                    .Select(Menu.GetMenuControl)
                    .TakeWhile(x => x is not null)
                    .Select(x => new MenuStackFrame(x.SubMenu, x!));

                this.history = new Stack<MenuStackFrame>(history);
                // Changes made in OnAfterRenderAsync do not re-render by themselves, so a render
                // is requested here.
                StateHasChanged();
                SyncHistoryParams();
            }
        }

        /// <summary>
        /// Callers do not wait for this. It writes true for every MenuControl in the history,
        /// including ones already written, one write at a time. Folder models have nothing to write
        /// and are skipped. The frames are copied first, as the history may change during a write.
        /// </summary>
        private async void SyncHistoryParams()
        {
            if (!StateClient.Joined) return;

            foreach (var control in history.Select(x => x.Control).OfType<MenuControl>().ToList())
            {
                await Helper.WriteAsync(true, control);
            }
        }

        private void UnsyncHistoryParams()
        {
            if (!StateClient.Joined) return;
            // Runs when the view is disposed and writes false for every MenuControl frame still in
            // the history.
            history.ForEach(UnSyncFrame);
        }

        private void UnSyncFrame(MenuStackFrame frame)
        {
            if (!StateClient.Joined) return;
            if (frame.Control is not MenuControl control) return;
            // The write is started but not awaited.
            _ = Helper.WriteAsync(false, control);
        }

        /// <summary>
        /// Opens a submenu.
        /// </summary>
        /// <param name="id">The id of the submenu to open.</param>
        /// <param name="control">The control that was clicked.</param>
        public void OpenMenu(string id, IMenuFolderControl control)
        {
            // An unknown id or a missing menu is ignored, and nothing is pushed.
            if (Menu is null || !Menu.HasMenu(id)) return;
            history.Push(new MenuStackFrame(id, control));
            UpdateHistoryStorage();
            StateHasChanged();
            SyncHistoryParams();
        }

        /// <summary>
        /// Opens the previous menu.
        /// </summary>
        public void Back()
        {
            if (!history.TryPop(out var last)) return;
            UpdateHistoryStorage();
            StateHasChanged();
            // The popped frame is written false before the remaining frames are written true
            // again.
            UnSyncFrame(last);
            SyncHistoryParams();
        }

        /// <summary>
        /// Opens a previous menu.
        /// </summary>
        /// <param name="count">The number of breadcrumbs to pop.</param>
        public void Pop(int count)
        {
            bool updated = false;
            // Pops up to count frames and stops early on an empty stack. Each popped frame is
            // written false. When nothing was popped, storage and parameters are left alone. This
            // method does not request a render itself. Breadcrumb clicks come through
            // EventCallbacks bound to this component, which re-render it after the click.
            for (int i = 0; i < count; i++)
            {
                if (!history.TryPop(out var last)) break;
                updated = true;
                UnSyncFrame(last);
            }

            if (!updated) return;
            UpdateHistoryStorage();
            SyncHistoryParams();
        }

        private void UpdateHistoryStorage()
        {
            // Ids are stored in stack order, top first, which is the order that OnAfterRenderAsync
            // reverses.
            historyStorage.Value = history.Select(x => x.Id).ToList();
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            UnsyncHistoryParams();
        }

        /// <inheritdoc/>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Menu is null) return;

            // The cascading value lets child control components reach this view and its menu
            // model.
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
            // Exposes the number of controls to CSS, as 0 when the menu has no controls list.
            builder.AddAttribute(23, "style", $"--count: {CurrentMenu.Controls?.Count ?? 0}");

            // Each control type gets its own renderer. Any control that matches none of these
            // cases is not drawn.
            foreach (var control in CurrentMenu.Controls.EmptyIfNull())
            {
                switch (control)
                {
                    case BuiltinMenuControl builtin:
                        builder.AddContent(24, builtin.RenderFragment);
                        break;

                    case FolderMenuControlModel folder:
                        builder.OpenComponent<ExpressionControls.FolderMenuControl>(25);
                        builder.AddComponentParameter(26, "Control", (IMenuFolderControl)folder);
                        builder.AddComponentParameter(27, "SubMenu", folder.SubMenu);
                        // Keying by the control instance keeps each component tied to its control
                        // across re-renders.
                        builder.SetKey(control);
                        builder.CloseComponent();
                        break;

                    case MenuControl menuControl:
                        builder.OpenComponent<ExpressionControls.GenericExpressionsMenuControl>(28);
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
            builder.OpenComponent<Breadcrumbs.Breadcrumb>(10);
            builder.CloseComponent();

            builder.OpenElement(12, "li");
            builder.AddAttribute(13, "class", "breadcrumb-item " + (HasHistory ? "link" : "active"));
            // The root crumb pops the whole history. history.Count is read at click time, not at
            // render time.
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Pop(history.Count)));
            builder.AddContent(15, AvatarName);
            builder.CloseElement();

            int index = 0;
            // Reversing lists the frames oldest first, so index 1 is the first submenu opened.
            foreach (var frame in history.Reverse())
            {
                bool isLast = ++index == history.Count;
                int pos = index;

                builder.OpenElement(16, "li");
                builder.AddAttribute(17, "class", "breadcrumb-item " + (isLast ? "active" : "link"));
                // Pops the frames above this one. With 3 frames, clicking pos 2 pops 1 frame, and
                // clicking the last (pos 3) pops 0, so nothing changes.
                builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Pop(history.Count - pos)));
                // Uses the control's name, or the raw id when the frame has no control.
                builder.AddContent(19, frame.Control is { } control ? control.GetName() : new MarkupString(frame.Id));
                builder.CloseElement();
            }
        }

        private readonly record struct MenuStackFrame(string Id, IMenuFolderControl Control);
    }
}
