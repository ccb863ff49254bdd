/*
 * Adds a ClientPos property to MouseEventArgs that packs its client X and Y into a Vector2 of
 * floats.
 */
using Microsoft.AspNetCore.Components.Web;
using System.Numerics;

namespace Zenvolin.VRC.OSCLink.Razor.Extensions;

public static class MouseEventExtensions
{
    extension(MouseEventArgs e)
    {
        public Vector2 ClientPos => new((float)e.ClientX, (float)e.ClientY);
    }
}
