/*
 * Gives two fixed theme instances, each with its serialized Value ("light" or "dark"), icon and
 * text colour CSS classes, and an Opposite that points to the other instance, so reading Opposite
 * flips between them.
 */
using System.Text.Json.Serialization;
using Zenvolin.Utilities;

namespace Zenvolin.VRC.OSCLink.Shared;

/// <summary>
/// Provides an enum based (either Light or Dark) type for theme.
/// </summary>
[JsonConverter(typeof(AbstractEnumConverter<Theme>))]
public abstract class Theme : AbstractEnum<Theme>
{
    public abstract string IconClass { get; }
    public abstract string ColorClass { get; }
    public abstract Theme Opposite { get; }
    
    public static readonly Theme Light = new LightTheme();
    public static readonly Theme Dark = new DarkTheme();
    
    private sealed class LightTheme : Theme
    {
        public override string Value => "light";
        public override string IconClass => "bi bi-sun-fill";
        public override string ColorClass => "text-white";
        /// <summary>
        /// Dark is read when Opposite is accessed, not when Light is constructed, so it is already
        /// set even though Light is created first.
        /// </summary>
        public override Theme Opposite => Dark;
    }

    private sealed class DarkTheme : Theme
    {
        public override string Value => "dark";
        public override string IconClass => "bi bi-moon-fill";
        public override string ColorClass => "text-body-tertiary";
        public override Theme Opposite => Light;
    }
}
