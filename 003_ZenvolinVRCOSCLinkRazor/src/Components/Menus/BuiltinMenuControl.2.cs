using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Zenvolin.VRC.OSCLink.Unity;

namespace Zenvolin.VRC.OSCLink.Razor.Components.Menus;

/// <summary>
/// Represents the built-in experience control.
/// </summary>
public class BuiltinMenuControl : IMenuControl
{
    /// <inheritdoc />
    public required string Name { get; set; }

    /// <summary>
    /// Gets the razor <see cref="System.Type"/> implementing a view of this control. 
    /// </summary>
    public required Type Component { get; set; }

    /// <summary>
    /// A render fragment for this control.
    /// </summary>
    public RenderFragment RenderFragment => builder =>
    {
        builder.OpenComponent(0, Component);
        // Component must declare a settable Control parameter that accepts this instance; Blazor
        // throws when rendering a component that lacks it.
        builder.AddAttribute(1, "Control", this);
        builder.CloseComponent();
    };
}
