/*
 * Enumerates three progress stages of an automatic update: downloading, unpacking, then ready.
 */
using Zenvolin.VRC.OSCLink.App.Services.Logging;
using Zenvolin.VRC.OSCLink.App.UI.Extensions;
using System.IO.Compression;
using System.Text.Json;

namespace Zenvolin.VRC.OSCLink.App.Services.Updates;

public enum AutoUpdaterProgressStep
{
    Downloading,
    Unpacking,
    Ready
}
