/*
 * Adds a ClientPos property to MouseEventArgs through a C# extension block, packing ClientX and
 * ClientY into a float Vector2.
 */
using Microsoft.AspNetCore.Components.Web;
using System.Numerics;

namespace Zenvolin.VRC.OSCLink.Razor.Extensions;

public static class MouseEventExtensions
{
    extension(MouseEventArgs e)
    {
        public Vector2 ClientPos
            => new Vector2(
                    (float)e.ClientX,
                    (float)e.ClientY);
    }
}
