/*
 * A two-member enum of Light and Dark, serialized through AbstractEnumConverter. Each member
 * supplies CSS icon and color classes and points to the other through Opposite, so toggling is
 * Theme.Opposite.
 */
using System.Text.Json.Serialization;
using Zenvolin.Utilities;

namespace Zenvolin.VRC.OSCLink.Shared;

[JsonConverter(typeof(AbstractEnumConverter<Theme>))]
public abstract class Theme : AbstractEnum<Theme>
{
    public static readonly Theme Light = new LightTheme();
    public static readonly Theme Dark = new DarkTheme();
    
    public abstract string IconClass { get; }
    public abstract string ColorClass { get; }
    public abstract Theme Opposite { get; }

    private class LightTheme : Theme
    {
        /// <summary>
        /// "light" is the serialized value.
        /// </summary>
        public override string Value => "light";
        public override string IconClass => "oi oi-sun";
        public override string ColorClass => "text-white";
        public override Theme Opposite => Dark;
    }
    private class DarkTheme : Theme
    {
        public override string Value => "dark";
        public override string IconClass => "oi oi-moon";
        public override string ColorClass => "text-body-tertiary";
        public override Theme Opposite => Light;
    }
}
