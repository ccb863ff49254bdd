#nullable enable

namespace Zenvolin.VRC.OSCLink.Razor.Components.Menus
{
    using System;

    using Zenvolin.VRC.OSCLink.Unity;

    /// <summary>
    /// Represents a control that renders a builtin component.
    /// </summary>
    public class BuiltinMenuControl : IMenuControl
    {
        /// <inheritdoc/>
        public required string Name { get; set; }

        /// <summary>
        /// Gets or sets the component.
        /// </summary>
        public required Type Component { get; set; }

        /// <inheritdoc/>
        public Microsoft.AspNetCore.Components.RenderFragment RenderFragment
        {
            // Each read returns a new delegate. The component it renders gets this control through
            // a parameter named "Control", so Component must declare a matching parameter or
            // rendering fails.
            get
            {
                return builder =>
                {
                    builder.OpenComponent(0, Component);
                    builder.AddAttribute(1, "Control", this);
                    builder.CloseComponent();
                };
            }
        }
    }
}
