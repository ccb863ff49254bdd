using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.Extensions.Logging;
using Zenvolin.VRC.OSCLink.App.Services.Logging;
using System.Diagnostics;

namespace Zenvolin.VRC.OSCLink.App.Components.Logging;

public partial class AppLogView : ComponentBase, IDisposable
{
    [Inject]
    AppLogService Service { get; set; }

    Virtualize<AppLogEntry> list;

    readonly List<AppLogEntry> logs = new();

    /// <summary>
    /// If the filter controls should be visible.
    /// </summary>
    [Parameter]
    public bool ShowFilters { get; set; } = true;

    /// <summary>
    /// Filters log entries from below this log level.
    /// </summary>
    [Parameter]
    public LogLevel? MinLevel { get; set; }

    /// <summary>
    /// A string that the 'Level' needs to contain in order to be shown.
    /// </summary>
    [Parameter]
    public string LevelFilter { get; set; } = "";

    /// <summary>
    /// A string that the 'Category' needs to contain in order to be shown.
    /// </summary>
    [Parameter]
    public string CategoryFilter { get; set; } = "";
    /// <summary>
    /// A string that the 'Message' needs to contain in order to be shown.
    /// </summary>
    [Parameter]
    public string MessageFilter { get; set; } = "";

    protected override void OnInitialized()
    {
        Service.Added += OnLogsAdded;
        Service.Cleared += OnLogsCleared;
    }

    protected override void OnParametersSet()
    {
        OnFiltersChanged();
    }

    public void OnLogsAdded(AppLogEntry entry)
    {
        // The service may raise Added on any thread, so the handler is marshalled onto the
        // renderer's context before touching the list.
        InvokeAsync(async () =>
        {
            if (!Filter(entry))
                return;

            // Inserting at index zero keeps the list newest first without re-sorting.
            logs.Insert(0, entry);
            // Asks the virtualized list to reload so the new row shows up.
            await list.RefreshDataAsync();
            StateHasChanged();
        });
    }

    void OnLogsCleared()
    {
        logs.Clear();
        StateHasChanged();
    }

    /// <summary>
    /// Rebuilds the list from the service's full history with the current filters. It doesn't call
    /// StateHasChanged because its callers already trigger a render.
    /// </summary>
    public void OnFiltersChanged()
    {
        logs.Clear();
        logs.AddRange(Service.Get().Where(Filter));
    }

    private bool Filter(AppLogEntry entry)
    {
        // LogLevel values rise with severity, Trace through Critical, so a higher MinLevel hides
        // more entries.
        if (MinLevel is not null && MinLevel > entry.Level)
            return false;

        // Matches the enum name, not the shown label, so "Info" finds Information entries but
        // "Fatal" matches nothing.
        if (!string.IsNullOrWhiteSpace(LevelFilter)
            && !entry.Level.ToString().Contains(LevelFilter, StringComparison.InvariantCultureIgnoreCase))
            return false;

        if (!string.IsNullOrWhiteSpace(CategoryFilter)
            && !entry.Category.Contains(CategoryFilter, StringComparison.InvariantCultureIgnoreCase))
            return false;

        if (!string.IsNullOrWhiteSpace(MessageFilter)
            && !entry.Message.Contains(MessageFilter, StringComparison.InvariantCultureIgnoreCase))
            return false;

        return true;
    }

    /// <summary>
    /// Unsubscribes so the service no longer holds a reference to this component after disposal.
    /// </summary>
    public void Dispose()
    {
        Service.Added -= OnLogsAdded;
        Service.Cleared -= OnLogsCleared;

        logs.Clear();
    }

    private void OpenLatestLog()
    {
        Process.Start("explorer", [AppLogService.LogFile]);
    }
}
