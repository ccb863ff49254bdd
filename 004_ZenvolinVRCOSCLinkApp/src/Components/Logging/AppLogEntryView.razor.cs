/*
 * Turns one log entry into display text and a CSS class: a short category name, a formatted
 * timestamp, a level label and a level-based style.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Zenvolin.VRC.OSCLink.App.Services.Logging;

namespace Zenvolin.VRC.OSCLink.App.Components.Logging;

public partial class AppLogEntryView : ComponentBase
{
    [Parameter]
    [EditorRequired]
    public AppLogEntry Entry { get; set; }

    /// <summary>
    /// Keeps only the text after the last dot, so "A.B.Worker" shows as "Worker"; a category with
    /// no dot shows whole.
    /// </summary>
    string Category => Entry.Category.Split('.').Last();
    string Time => Entry.Timestamp.ToString("yyyy-MM-dd HH:mm:ss");
    string Level => Entry.Level switch
    {
        LogLevel.Trace => nameof(LogLevel.Trace),
        LogLevel.Debug => nameof(LogLevel.Debug),
        LogLevel.Information => "Info",
        LogLevel.Warning => "Warning",
        LogLevel.Error => nameof(LogLevel.Error),
        LogLevel.Critical => "Fatal",
        LogLevel.None => "None",
        _ => "None",
    };
    /// <summary>
    /// Information has no arm of its own, so it shares "level-info" with None and any unknown
    /// level.
    /// </summary>
    string Class => Entry.Level switch
    {
        LogLevel.Trace => "level-trace",
        LogLevel.Debug => "level-debug",
        LogLevel.Warning => "level-warn",
        LogLevel.Error => "level-error",
        LogLevel.Critical => "level-crit",
        LogLevel.None => "level-info",
        _ => "level-info",
    };
}
