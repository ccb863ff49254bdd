#nullable enable

namespace Zenvolin.VRC.OSCLink.Razor.Components.Menus
{
    using System.Threading.Tasks;

    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;

    using Zenvolin.Utilities;
    using Zenvolin.VRC.OSCLink.Unity;

    /// <summary>
    /// Generic wrapper component for control views.
    /// </summary>
    public class MenuControlView<T> : ComponentBase
        where T : IMenuControl
    {
        private MarkupString label;

        /// <summary>
        /// Gets or sets the control to render.
        /// </summary>
        [Parameter]
        public T Control { get; set; }

        /// <summary>
        /// Gets or sets the menu view.
        /// </summary>
        [CascadingParameter]
        public MenuView View { get; set; }

        /// <summary>
        /// Gets the overlay.
        /// </summary>
        protected virtual RenderFragment Overlay => null;

        /// <summary>
        /// Gets the edit overlay.
        /// </summary>
        protected virtual RenderFragment EditOverlay => null;

        /// <summary>
        /// Gets the icon that is rendered at the bottom right of the control.
        /// </summary>
        protected virtual string ActionIcon => null;

        /// <summary>
        /// Gets the icon.
        /// </summary>
        protected virtual string Icon
        {
            get
            {
                // A MenuControl whose icon resource cannot be resolved falls through to the
                // generic image, as does a folder without an icon. Menu is null when no MenuView
                // cascades itself, and that case also ends at the generic image.
                switch (Control)
                {
                    // Resource data is embedded inline as a data URI, so no separate request is
                    // made for it.
                    case MenuControl control
                        when Menu?.GetResource(control.Icon) is { } resource:
                        return $"data:{resource.MimeType};base64,{resource.Data}";

                    case FolderMenuControlModel { Icon: { } } submenu: return submenu.Icon;

                    default: return Assets["_content/Zenvolin.VRC.OSCLink.Razor/img/vrc3/BSX_GM_Generic.png"];
                }
            }
        }

        private MenuViewModel Menu => View?.Menu;

        /// <inheritdoc/>
        protected override void OnParametersSet()
        {
            // The label is recomputed whenever parameters change. A null Control leaves an empty
            // default markup string.
            label = Control?.GetMarkupName() ?? default;
        }

        /// <summary>
        /// Called when the control is clicked.
        /// </summary>
        /// <returns></returns>
        protected virtual Task ControlClicked()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Called when down event is detected on the control.
        /// </summary>
        /// <returns></returns>
        protected virtual Task OnPointerDown()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Called when up event is detected on the control.
        /// </summary>
        /// <returns></returns>
        protected virtual Task OnPointerUp()
        {
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed per source position so the diff can match frames between
            // renders. Gaps in the numbering are harmless, but a number must never be computed at
            // run time.
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", "btn btn-outline-secondary menu-control");
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ControlClicked));
            builder.AddAttribute(3, "onpointerdown", EventCallback.Factory.Create<PointerEventArgs>(this, OnPointerDown));
            builder.AddAttribute(4, "onpointerup", EventCallback.Factory.Create<PointerEventArgs>(this, OnPointerUp));

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "menu-control-content");

            builder.OpenElement(7, "img");
            builder.AddAttribute(8, "class", "menu-control-icon no-select");
            builder.AddAttribute(9, "src", Icon);
            // This attribute is written without a value.
            builder.AddAttribute(10, "alt");
            builder.CloseElement();

            builder.AddContent(12, Overlay);

            // The action icon block renders only for a non-empty string. Its sequence numbers
            // (13–18) must not collide with those that follow.
            if (!ActionIcon.IsNullOrEmpty())
            {
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "menu-control-action_icon-container");
                builder.OpenElement(15, "img");
                builder.AddAttribute(16, "class", "no-select");
                builder.AddAttribute(17, "src", ActionIcon);
                builder.AddAttribute(18, "alt");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "menu-control-label");
            builder.AddContent(21, label);
            builder.CloseElement();

            builder.CloseElement();

            // The edit overlay sits inside the button but outside the content div, so it is laid
            // over the whole control.
            builder.AddContent(23, EditOverlay);

            builder.CloseElement();
        }
    }
}
