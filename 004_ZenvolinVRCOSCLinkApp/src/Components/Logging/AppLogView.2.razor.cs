/*
 * Shows application log entries in a table with optional text filters above a virtualized list.
 * The component keeps its own filtered list. OnFiltersChanged rebuilds it from the service's
 * entries through Filter, and OnLogsAdded puts each new matching entry at the top. It subscribes
 * to the service's Added and Cleared events in OnInitialized and removes those handlers in
 * Dispose. Typing in a filter cell writes the text into the matching filter property and rebuilds
 * the list. A fixed button opens the log file with Explorer.
 */
using System.Diagnostics;
using System.Linq.Expressions;
using Zenvolin.VRC.OSCLink.App.Services.Logging;
using Zenvolin.VRC.OSCLink.Razor.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.Extensions.Logging;


namespace Zenvolin.VRC.OSCLink.App.Components.Logging;

public class AppLogView : ComponentBase, IDisposable
{
    /// <summary>
    /// The same value is written literally inside the markup strings below, so changing it means
    /// changing those strings too. It is added to every element so that styles keyed on this
    /// attribute apply to them.
    /// </summary>
    const string ScopeAttribute = "b-bc8h39dz3z";

    /// <summary>
    /// Set by the reference capture during rendering, and used by OnLogsAdded to make the list
    /// reload its items.
    /// </summary>
    Virtualize<AppLogEntry> list;

    [Parameter]
    public bool ShowFilters { get; set; } = true;

    [Parameter]
    public string LevelFilter { get; set; } = "";

    [Parameter]
    public string CategoryFilter { get; set; } = "";

    [Parameter]
    public string MessageFilter { get; set; } = "";

    [Parameter]
    public LogLevel? MinLevel { get; set; }

    /// <summary>
    /// Passed as Items to Virtualize and changed in place, so the list shows changes only after a
    /// refresh or a re-render.
    /// </summary>
    readonly List<AppLogEntry> logs = [];

    [Inject]
    AppLogService Service { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "table");
        builder.AddAttribute(1, "class", "table");
        builder.AddAttribute(2, ScopeAttribute);
        builder.AddMarkupContent(3,
            "<thead class=\"bg-white\" b-bc8h39dz3z><tr b-bc8h39dz3z>" +
            "<th class=\"header-level\" b-bc8h39dz3z>Level</th>" +
            "<th class=\"header-time\" b-bc8h39dz3z>Time</th>" +
            "<th class=\"header-category\" b-bc8h39dz3z>Category</th>" +
            "<th class=\"header-message\" b-bc8h39dz3z>Message</th>" +
            "</tr></thead>");
        builder.OpenElement(4, "tbody");
        builder.AddAttribute(5, ScopeAttribute);

        // The filter row has an empty cell under the Time column, so the Level, Category and
        // Message inputs line up with their headers.
        if (ShowFilters)
        {
            builder.OpenElement(6, "tr");
            builder.AddAttribute(7, ScopeAttribute);
            AddFilterCell(builder, 8, LevelFilter, value => LevelFilter = value, () => LevelFilter);
            builder.AddMarkupContent(9, "<td b-bc8h39dz3z></td>");
            AddFilterCell(builder, 10, CategoryFilter, value => CategoryFilter = value, () => CategoryFilter);
            AddFilterCell(builder, 11, MessageFilter, value => MessageFilter = value, () => MessageFilter);
            builder.CloseElement();
        }

        builder.OpenComponent<Virtualize<AppLogEntry>>(12);
        builder.AddComponentParameter(13, nameof(Virtualize<AppLogEntry>.Items), logs);
        builder.AddComponentParameter(14, nameof(Virtualize<AppLogEntry>.ChildContent), (RenderFragment<AppLogEntry>)(entry => entryBuilder =>
        {
            entryBuilder.OpenComponent<AppLogEntryView>(0);
            entryBuilder.AddComponentParameter(1, "Entry", entry);
            entryBuilder.CloseComponent();
        }));
        // The list field stays null until this capture runs on the first render.
        builder.AddComponentReferenceCapture(15, reference => list = (Virtualize<AppLogEntry>)reference);
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(16, "button");
        builder.AddAttribute(17, "class", "btn btn-purple round fixed-bottom w-fit m-2 d-flex flex-row");
        builder.AddAttribute(18, "style", "left: auto");
        builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenLatestLog));
        builder.AddAttribute(20, ScopeAttribute);
        builder.AddMarkupContent(21, "<i class=\"bi bi-folder2-open\" b-bc8h39dz3z></i>");
        builder.AddMarkupContent(22, "<span class=\"btn-foldout_text\" style=\"width: 7rem; padding-left: 0.5ch\" b-bc8h39dz3z>Open latest.log</span>");
        builder.CloseElement();
    }

    /// <summary>
    /// The region lets each cell restart its inner sequence numbers. setValue writes the filter
    /// property, and valueExpression names that property for the input component.
    /// </summary>
    void AddFilterCell(RenderTreeBuilder builder, int sequence, string value, Action<string> setValue, Expression<Func<string>> valueExpression)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "td");
        builder.AddAttribute(1, ScopeAttribute);
        builder.OpenComponent<InputText2>(2);
        builder.AddComponentParameter(3, "class", "form-control form-control-sm flex-grow-1");
        builder.AddComponentParameter(4, "OnKeyPress", true);
        builder.AddComponentParameter(5, "DebounceMs", (int?)300);
        builder.AddComponentParameter(6, "Value", value);
        builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, newValue =>
        {
            // The new text is stored before OnFiltersChanged runs, so the rebuild uses it. The
            // callback is bound to this component, so the component re-renders after the handler
            // returns.
            setValue(newValue);
            OnFiltersChanged();
        }));
        builder.AddComponentParameter(8, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// These handlers must stay paired with the removals in Dispose. Otherwise the service keeps
    /// calling a component that has been disposed.
    /// </summary>
    protected override void OnInitialized()
    {
        Service.Added += OnLogsAdded;
        Service.Cleared += OnLogsCleared;
    }

    /// <summary>
    /// Called when parameters are set
    /// </summary>
    protected override void OnParametersSet() => OnFiltersChanged();

    /// <summary>
    /// Called when a log is added from <see cref="AppLogService.Add(AppLogEntry)"/>.
    /// </summary>
    public void OnLogsAdded(AppLogEntry entry)
    {
        // InvokeAsync runs the update on the component's dispatcher, even when the service raises
        // Added on another thread.
        InvokeAsync(async () =>
        {
            // An entry that fails the current filters is dropped here. It appears again only when
            // OnFiltersChanged rebuilds the list from the service.
            if (!Filter(entry)) return;

            // Inserting at index 0 puts the newest entry first. RefreshDataAsync then makes
            // Virtualize read Items again before the re-render.
            logs.Insert(0, entry);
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
    /// Updates logs using the current filter.
    /// </summary>
    public void OnFiltersChanged()
    {
        // Rebuilds the list from scratch. For example, with entries at Information, Warning and
        // Error and MinLevel set to Warning, two entries remain.
        logs.Clear();
        logs.AddRange(Service.Get().Where(Filter));
    }
    bool Filter(AppLogEntry entry)
    {
        // This relies on the LogLevel enum order. With MinLevel at Warning, an Information entry
        // fails because Warning is greater than Information.
        if (MinLevel is not null && MinLevel > entry.Level) return false;
        // A whitespace-only filter is ignored. Otherwise the level name must contain the text in
        // any case, so "warn" matches Warning.
        if (!string.IsNullOrWhiteSpace(LevelFilter) &&
            !entry.Level.ToString().Contains(LevelFilter, StringComparison.InvariantCultureIgnoreCase)) return false;
        if (!string.IsNullOrWhiteSpace(CategoryFilter) &&
            !entry.Category.Contains(CategoryFilter, StringComparison.InvariantCultureIgnoreCase)) return false;
        if (!string.IsNullOrWhiteSpace(MessageFilter) &&
            !entry.Message.Contains(MessageFilter, StringComparison.InvariantCultureIgnoreCase)) return false;

        // Reached only when every filter that is set has matched.
        return true;
    }
    public void Dispose()
    {
        Service.Added -= OnLogsAdded;
        Service.Cleared -= OnLogsCleared;
        logs.Clear();
    }

    void OpenLatestLog()
    {
        // Passes the log file path as the single argument to explorer.
        Process.Start("explorer", [AppLogService.LogFile]);
    }
}
