/*
 * Presents the local sync outbox. Pending changes are listed separately from failed or conflicting
 * ones, and each entry gets a field-by-field comparison with the server copy. Per-table record
 * counts and the last sync time are shown as well. Reload rebuilds every collection from
 * LocalStore.Current; it runs on construction, on the engine's DataChanged event, and when the
 * engine's issue count, pending count or last-sync time changes. Keep and Discard pass the outbox
 * item to the SyncEngine singleton and reload. Dispose detaches from that long-lived engine.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Text.Json.Nodes;
using PelvoTo.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace PelvoTo.Desktop.ViewModels;

/// <summary>
/// Server is empty and Differs is false when the outbox item carries no server copy.
/// </summary>
public sealed class FieldDiff
{
    public string Field { get; init; } = "";
    public string Mine { get; init; } = "";
    public string Server { get; init; } = "";
    public bool Differs { get; init; }
}

public sealed class SyncIssueViewModel
{
    public OutboxItem Item { get; init; } = new();
    public bool IsConflict { get; init; }
    public string Title { get; init; } = "";
    public string Subtitle { get; init; } = "";
    public string Message { get; init; } = "";
    public ObservableCollection<FieldDiff> Fields { get; } = new();

    /// <summary>
    /// A non-conflict item only offers a retry. A conflicting update whose server record is gone is
    /// recreated instead of overwritten.
    /// </summary>
    public string KeepLabel => !IsConflict ? "Retry"
        : Item.Server is null && Item.Op == "update" ? "Recreate with my version"
        : "Keep my version";
    public string DiscardLabel => IsConflict ? "Use server version" : "Discard my change";
}

public sealed class TableCount
{
    public string Name { get; init; } = "";
    public int Count { get; init; }
}

public partial class SyncViewModel : ViewModelBase, IDisposable
{
    public SyncEngine Engine => SyncEngine.Instance;

    [ObservableProperty] private bool _hasIssues;
    [ObservableProperty] private bool _hasPending;
    [ObservableProperty] private string _lastSyncText = "";

    public ObservableCollection<SyncIssueViewModel> Issues { get; } = new();
    public ObservableCollection<SyncIssueViewModel> Pending { get; } = new();
    public ObservableCollection<TableCount> Tables { get; } = new();

    /// <summary>
    /// This order sets the order of the Tables list, and it also supplies the display names used by
    /// Label.
    /// </summary>
    private static readonly (string table, string label)[] TableLabels =
    [
        ("projects","Projects"),("workers","Workers"),("attendance","Attendance records"),
        ("transactions","Transactions"),("invoices","Invoices & quotes"),("vendors","Vendors"),
        ("purchase_orders","Purchase orders"),("materials","Materials"),("tools","Tools"),
        ("tasks","Tasks"),("calendar_events","Calendar events"),("candidates","Candidates"),
        ("documents","Documents"),("payroll_runs","Pay runs"),("users","Team members")
    ];

    public SyncViewModel()
    {
        Engine.DataChanged += Reload;
        Engine.PropertyChanged += OnEngineChanged;
        Reload();
    }

    public void Dispose()
    {
        Engine.DataChanged -= Reload;
        Engine.PropertyChanged -= OnEngineChanged;
    }

    private void OnEngineChanged(object? s, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Other engine property changes are ignored, to avoid rebuilding the lists on every
        // update.
        if (e.PropertyName is nameof(SyncEngine.IssueCount) or nameof(SyncEngine.PendingCount) or nameof(SyncEngine.LastSyncedAt)) Reload();
    }

    private static string Label(string table, JsonObject? row, string id)
    {
        // The first present field among name, title, number and description wins. Person-like rows
        // fall back to first name plus last name.
        var name = JsonX.Str(row?["name"]) ?? JsonX.Str(row?["title"]) ?? JsonX.Str(row?["number"]) ?? JsonX.Str(row?["description"]);
        if (name is null && row?["firstName"] is not null) name = $"{JsonX.Str(row["firstName"])} {JsonX.Str(row["lastName"])}";
        // TrimEnd strips trailing 's' characters, so "Workers" becomes "Worker · …". Unknown
        // tables produce a default tuple with a null label and fall back to the raw table name.
        // Without a name, the first 8 characters of the id are shown, so the id must be at least 8
        // characters long.
        return $"{TableLabels.FirstOrDefault(x => x.table == table).label ?? table}".TrimEnd('s') + " · " + (name ?? id[..8]);
    }

    /// <summary>
    /// Scalars render through JsonX.Str, while objects and arrays render as JSON text. Null becomes
    /// "—".
    /// </summary>
    private static string Show(JsonNode? n) => n is JsonValue v ? JsonX.Str(v) ?? "—" : n?.ToJsonString() ?? "—";

    private void Reload()
    {
        // With no open store, the existing lists are left as they are.
        var store = LocalStore.Current; if (store is null) return;
        Issues.Clear(); Pending.Clear();
        foreach (var row in store.Outbox())
        {
            // The title prefers the current local row, then the server copy, then the outgoing
            // data.
            var local = store.Get(row.Table, row.RecordId);
            var vm = new SyncIssueViewModel
            {
                Item = row,
                Title = Label(row.Table, local ?? row.Server ?? row.Data, row.RecordId),
                Subtitle = $"{row.Op} · {row.CreatedAt.ToLocalTime():d MMM HH:mm}",
                Message = row.Message ?? "",
                IsConflict = row.Status == "conflict"
            };
            // Only fields present in the outgoing change are compared, as rendered strings; for
            // example, "5" and 5 both show as 5 and count as equal.
            if (row.Data is not null)
                foreach (var (field, mineNode) in row.Data)
                {
                    var mine = Show(mineNode); var srv = row.Server is null ? "" : Show(row.Server[field]);
                    vm.Fields.Add(new FieldDiff { Field = field, Mine = mine, Server = srv, Differs = row.Server is not null && mine != srv });
                }
            (row.Status == "pending" ? Pending : Issues).Add(vm);
        }
        HasIssues = Issues.Count > 0;
        HasPending = Pending.Count > 0;
        Tables.Clear();
        foreach (var (name, label) in TableLabels)
        {
            // Tables with no rows are left out of the summary.
            var c = store.Count(name);
            if (c > 0) Tables.Add(new TableCount { Name = label, Count = c });
        }
        // The time is converted to local time for display, for example "Last synced 3 Feb 2025,
        // 14:05".
        LastSyncText = Engine.LastSyncedAt is { } t ? $"Last synced {t.ToLocalTime():d MMM yyyy, HH:mm}" : "Not synced yet";
    }

    [RelayCommand] private Task SyncNowAsync() => Engine.SyncNowAsync();

    [RelayCommand]
    private void Keep(SyncIssueViewModel issue)
    {
        // This mirrors KeepLabel: conflicts keep the local version, and any other issue is
        // retried.
        if (issue.IsConflict) Engine.KeepMine(issue.Item);
        else Engine.Retry(issue.Item);
        Reload();
    }

    /// <summary>
    /// Both conflicts and errors resolve by taking the server version, which matches DiscardLabel.
    /// </summary>
    [RelayCommand]
    private void Discard(SyncIssueViewModel issue) { Engine.UseServer(issue.Item); Reload(); }

    [RelayCommand] private Task ResetAsync() => Engine.ResetAsync();
}
