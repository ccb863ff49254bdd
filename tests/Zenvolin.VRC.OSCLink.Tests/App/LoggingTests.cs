/*
 * Checks that app log entries come back newest first and reach the log file, that AppLogView
 * filters them by category and level, and that Clear empties both the service and the view.
 */
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Zenvolin.VRC.OSCLink.App.Components.Logging;
using Zenvolin.VRC.OSCLink.App.Services.Logging;

namespace Zenvolin.VRC.OSCLink.Tests.App;

public class LoggingTests : AppTestContext
{
    [Fact]
    public async Task AppLog_KeepsEntriesNewestFirst_FiltersThemAndClears()
    {
        var log = App.Services.GetRequiredService<AppLogService>();
        // Clearing first leaves only the three entries written below, so the exact order check
        // holds.
        log.Clear();
        var loggers = App.Services.GetRequiredService<ILoggerFactory>();
        loggers.CreateLogger("Zenvolin.VRC.OSCLink.Osc").LogInformation("Started on {port}", 9001);
        loggers.CreateLogger("Other.Library").LogWarning("Unrelated");
        loggers.CreateLogger("Zenvolin.VRC.OSCLink.Osc").LogDebug("Details");

        Assert.Equal(["Details", "Unrelated", "Started on 9001"], log.Get().Select(x => x.Message));
        Assert.Contains("[Information] Zenvolin.VRC.OSCLink.Osc: Started on 9001", File.ReadAllText(AppLogService.LogFile));

        // Of the three entries, only the Information one from the Osc category passes both the
        // category filter and MinLevel.
        var view = Render<AppLogView>(p => p.Add(x => x.ShowFilters, false).Add(x => x.CategoryFilter, "Zenvolin.VRC.OSCLink").Add(x => x.MinLevel, LogLevel.Information));
        Assert.Equal(["Started on 9001"], view.FindAll(".log-message").Select(x => x.TextContent.Trim()));

        // Clear runs on the renderer's dispatcher, so the view can re-render with no entries.
        await view.InvokeAsync(log.Clear);
        Assert.Empty(log.Get());
        Assert.Empty(view.FindAll(".log-entry"));
    }
}
