/*
 * Update progress stages, numbered 0 to 2: downloading, unpacking, ready.
 */
namespace Zenvolin.VRC.OSCLink.App.Services.Updates;

public enum AutoUpdaterProgressStep : int
{
    Downloading,
    Unpacking,
    Ready
}
