/*
 * Keeps a local store in step with a server through one shared observable instance. Start loads
 * the saved sync time and starts a dispatcher timer, and Queue records a local change; both, like
 * the conflict actions, end in SyncNowAsync. SyncNowAsync checks connectivity and session, pushes
 * the outbox, then pulls server changes, and stores cursor and timestamps as store metadata. The
 * bound properties feed StatusText, which is re-raised whenever a property it depends on changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;

namespace PelvoTo.Desktop.Services;

/// <summary>
/// The sync engine: poll on a 30 s timer plus push-on-write, a delta cursor with
/// a 500-unit overlap so nothing is missed at the boundary, conflicts kept with
/// both versions for the user to resolve, and the base row version sent with
/// every change.
/// </summary>
public partial class SyncEngine : ObservableObject
{
    /// <summary>
    /// One shared instance, so the timer, the running flag and the counts are common to every
    /// caller.
    /// </summary>
    public static SyncEngine Instance { get; } = new();

    /// <summary>
    /// Used by PullAsync to step the cursor back: a cursor of 1200 pulls from 700, and a cursor of
    /// 300 is clamped to 0.
    /// </summary>
    private const int Overlap = 500;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(StatusText), nameof(IsHealthy), nameof(IsOfflineOnly))] private bool isOnline = true;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(StatusText))] private bool isSyncing;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(StatusText))] private DateTime? lastSyncedAt;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(StatusText))] private int pendingCount;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(StatusText), nameof(HasIssues), nameof(IsHealthy), nameof(IsOfflineOnly))] private int issueCount;
    [ObservableProperty] private string? lastError;

    public event Action? DataChanged;
    public bool HasIssues => IssueCount > 0;

    /// <summary>True when the device is online and no change needs review.</summary>
    public bool IsHealthy => IsOnline && IssueCount == 0;

    /// <summary>Offline, but nothing needs review — changes are just buffered locally.</summary>
    public bool IsOfflineOnly => !IsOnline && IssueCount == 0;

    public string StatusText
    {
        get
        {
            // Checks run in priority order: issues, offline, syncing, pending, never synced,
            // synced. For example, three conflicts while offline still shows "3 changes need
            // review".
            if (IssueCount > 0) return $"{IssueCount} change{(IssueCount == 1 ? "" : "s")} need review";
            if (!IsOnline) return PendingCount > 0 ? $"Offline · {PendingCount} change{(PendingCount == 1 ? "" : "s")} waiting" : "Offline";
            if (IsSyncing) return "Syncing…";
            if (PendingCount > 0) return $"{PendingCount} change{(PendingCount == 1 ? "" : "s")} to sync";
            if (LastSyncedAt == null) return "Not synced yet";
            return "Synced " + Ago(LastSyncedAt.Value);
        }
    }

    /// <summary>
    /// Compares against UtcNow, so t must be UTC. The casts truncate, so 90 minutes shows "1 h
    /// ago". Anything a day or older shows a local date instead.
    /// </summary>
    private static string Ago(DateTime t)
    {
        var d = DateTime.UtcNow - t;
        if (d.TotalSeconds < 60) return "just now";
        if (d.TotalMinutes < 60) return $"{(int)d.TotalMinutes} min ago";
        if (d.TotalHours < 24) return $"{(int)d.TotalHours} h ago";
        return t.ToLocalTime().ToString("d MMM HH:mm");
    }

    public void Start()
    {
        if (LocalStore.Current is null) return;
        // RoundtripKind keeps the UTC kind of the "o" string written by SyncNowAsync. A missing or
        // unparsable value gives null, which shows "Not synced yet".
        LastSyncedAt = DateTime.TryParse(LocalStore.Current.GetMeta("sync.lastAt"), null,
            System.Globalization.DateTimeStyles.RoundtripKind, out var done) ? done : null;
        RefreshCounts();
        // Stops any earlier timer so that repeated Start calls do not stack up ticks.
        _timer?.Stop();
        _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };
        // Fire-and-forget; a tick that lands during a running sync returns at once because of the
        // running flag.
        _timer.Tick += (_, _) => _ = SyncNowAsync();
        _timer.Start();
        _ = SyncNowAsync();
    }

    public void Stop() { _timer?.Stop(); _timer = null; }

    private DispatcherTimer? _timer;
    /// <summary>
    /// A plain re-entrancy flag, checked and set before the first await in SyncNowAsync.
    /// </summary>
    private bool _running;

    public void RefreshCounts()
    {
        if (LocalStore.Current is not { } store) return;
        var (pending, conflicts) = store.OutboxCounts();
        PendingCount = pending;
        IssueCount = conflicts;
        // Setting a count to the value it already has raises nothing, so this forces the
        // time-relative "Synced … ago" text to be read again.
        OnPropertyChanged(nameof(StatusText));
    }

    /// <summary>Queue a local change and attempt to push immediately.</summary>
    public void Queue(string table, string op, string recordId, JsonObject? data)
    {
        LocalStore.Current?.QueueChange(table, op, recordId, data);
        RefreshCounts();
        DataChanged?.Invoke();
        _ = SyncNowAsync();
    }

    public async Task SyncNowAsync()
    {
        // A change queued while a sync is running is not pushed by that run once its outbox read
        // is done; it waits for the next call or tick, up to 30 s later.
        if (_running || LocalStore.Current is not { } store) return;
        _running = true;
        IsSyncing = true;
        try
        {
            // Offline leaves LastSyncedAt and the cursor untouched.
            IsOnline = await AppServices.Api.PingAsync();
            if (!IsOnline) return;
            if (!await AppServices.Api.EnsureSessionAsync())
            {
                LastError = "Your session has expired. Sign in again to sync.";
                return;
            }

            var changed = await PushAsync(store);
            // The non-short-circuiting |= means the pull always runs after the push, whatever the
            // push returned.
            changed |= await PullAsync(store);

            LastSyncedAt = DateTime.UtcNow;
            // The "o" round-trip format matches the RoundtripKind parse in Start.
            store.SetMeta("sync.lastAt", LastSyncedAt.Value.ToString("o"));
            LastError = null;
            if (changed) DataChanged?.Invoke();
        }
        catch (HttpRequestException) { IsOnline = false; }
        catch (Exception ex) { LastError = ex.Message; }
        finally
        {
            // Runs even after a failure, so outbox marks already made are reflected in the counts.
            RefreshCounts();
            IsSyncing = false;
            // Cleared last, in finally, so an exception can never leave syncing blocked for good.
            _running = false;
        }
    }

    // ------------------------------------------------------------- push -----

    /// <summary>
    /// Push the outbox in batches of 100. Each change carries the row version it
    /// was based on.
    /// </summary>
    private static async Task<bool> PushAsync(LocalStore store)
    {
        // Only pending items are sent; conflict and error items wait for KeepMine, UseServer or
        // Retry.
        var pending = store.Outbox("pending");
        if (pending.Count == 0) return false;

        // For example, 250 pending items go out as batches of 100, 100 and 50.
        foreach (var batch in pending.Chunk(100))
        {
            var body = new
            {
                changes = batch.Select(o => new
                {
                    id = o.Id,
                    table = o.Table,
                    op = o.Op,
                    recordId = o.RecordId,
                    baseVersion = o.BaseVersion,
                    data = Clean(o.Data),
                }),
            };
            var results = await AppServices.Api.PostAsync<List<PushResult>>("/sync/push", body);

            // Each result refers to an outbox entry by its Id.
            foreach (var r in results!)
            {
                switch (r.Status)
                {
                    case "applied":
                        // The server's copy then replaces the local row; a null row means the
                        // applied change was a delete.
                        store.RemoveOutbox(r.Id);
                        if (r.Row is not null) store.UpsertFromServer(r.Table, r.Row, force: true);
                        else store.DeleteFromServer(r.Table, r.RecordId, force: true);
                        break;
                    case "conflict":
                        // Keep the local intent AND the server's version so the user
                        // resolves it explicitly — never a silent overwrite.
                        store.MarkOutbox(r.Id, "conflict", r.Message, r.Row);
                        break;
                    default:
                        store.MarkOutbox(r.Id, "error", r.Message, r.Row);
                        break;
                }
            }
        }
        // True whenever anything was pending, even if every item came back as a conflict or an
        // error.
        return true;
    }

    /// <summary>Send only entity fields, never the local bookkeeping ones.</summary>
    private static JsonObject? Clean(JsonObject? data)
    {
        if (data is null) return null;
        // Works on a deep clone so that stripping fields leaves the outbox data intact.
        var copy = (JsonObject)data.DeepClone();
        foreach (var k in new[] { "id", "tenantId", "rowVersion", "_local", "createdAt", "updatedAt", "createdBy" })
            copy.Remove(k);
        return copy;
    }

    // ------------------------------------------------------------- pull -----

    private static readonly TimeSpan FullResync = TimeSpan.FromDays(7);

    /// <summary>
    /// Delta pull from the cursor. A periodic FULL reconciliation (pull everything
    /// and drop local rows the server no longer has) catches rows removed on the
    /// server that deltas never report.
    /// </summary>
    private static async Task<bool> PullAsync(LocalStore store)
    {
        // A missing or invalid cursor gives 0, which forces a full pull.
        var cursor = long.TryParse(store.GetMeta("sync.cursor"), out var c) ? c : 0;
        var lastFull = DateTime.TryParse(store.GetMeta("sync.lastFull"), null,
            System.Globalization.DateTimeStyles.RoundtripKind, out var lf) ? lf : DateTime.MinValue;
        // Full when never synced or when the last full pass is over seven days old; a missing
        // lastFull becomes MinValue and so also forces a full pull.
        var full = cursor == 0 || DateTime.UtcNow - lastFull > FullResync;
        var since = full ? 0 : Math.Max(0, cursor - Overlap);

        var changed = false;
        // Filled only in full mode: maps each table to the row ids the server returned.
        Dictionary<string, HashSet<string>>? seen = full ? new() : null;
        while (true)
        {
            var page = await AppServices.Api.GetAsync<PullPage>($"/sync/pull?since={since}");

            // Each page is applied inside one store batch.
            store.Batch(() =>
            {
                foreach (var (table, rows) in page!.Tables)
                    foreach (var row in rows)
                    {
                        store.UpsertFromServer(table, row, force: false);
                        if (seen is not null && JsonX.Str(row["id"]) is { } pid)
                        {
                            if (!seen.TryGetValue(table, out var set)) seen[table] = set = new HashSet<string>();
                            set.Add(pid);
                        }
                    }
                foreach (var d in page.Deletes)
                    store.DeleteFromServer(d.Table, d.Id, force: false);
            });

            // Counts tables and deletes on the page, not rows.
            changed |= page!.Tables.Count > 0 || page.Deletes.Count > 0;
            since = page.Cursor;
            // Saved per page, so an interrupted pull resumes after the last page that was applied.
            store.SetMeta("sync.cursor", page.Cursor.ToString());
            if (!page.HasMore) break;
        }

        // Prune: anything still local but absent on the server is stale. Skip rows
        // still marked local so unpushed offline work is never clobbered.
        if (full && seen is not null)
        {
            // The fixed table list also prunes tables for which the server returned no rows at
            // all; if it sends no "tools" rows, every tools row not marked local is deleted.
            var tables = seen.Keys.Concat(new[] { "projects", "workers", "vendors", "materials", "tools", "tasks" }).Distinct();
            store.Batch(() =>
            {
                foreach (var t in tables)
                    foreach (var row in store.All(t))
                    {
                        var id = JsonX.Str(row["id"]);
                        if (id is null) continue;
                        if (seen.TryGetValue(t, out var set) && set.Contains(id)) continue;
                        if (row["_local"] is not null) continue; // keep unsaved local rows
                        store.DeleteFromServer(t, id, force: false);
                    }
            });
            // Written only after the prune finishes, so a failure part way through repeats the
            // full pass next time.
            store.SetMeta("sync.lastFull", DateTime.UtcNow.ToString("o"));
        }
        return changed;
    }

    // ------------------------------------------------------- conflicts ------

    public void KeepMine(OutboxItem item)
    {
        var store = LocalStore.Current!;
        // An update conflict can come back with no server row; it is then re-sent as a create.
        if (item.Server is null && item.Op == "update")
        {
            // No server row to re-base on: re-queue the full local row from its
            // current local value instead.
            var current = store.Get(item.Table, item.RecordId);
            store.RemoveOutbox(item.Id);
            if (current is not null) store.QueueChange(item.Table, "create", item.RecordId, current);
        }
        else
        {
            // Re-send with the latest known version as base.
            store.RequeueOutbox(item.Id, item.Server is { } server ? JsonX.Long(server["rowVersion"]) : null);
        }
        RefreshCounts();
        _ = SyncNowAsync();
    }

    /// <summary>
    /// Drops the local change and adopts the server state; a null server row means the record is
    /// deleted locally.
    /// </summary>
    public void UseServer(OutboxItem item)
    {
        var store = LocalStore.Current!;
        store.RemoveOutbox(item.Id);
        if (item.Server is not null) store.UpsertFromServer(item.Table, item.Server, force: true);
        else store.DeleteFromServer(item.Table, item.RecordId, force: true);
        RefreshCounts();
        DataChanged?.Invoke();
        _ = SyncNowAsync();
    }

    public void Retry(OutboxItem item)
    {
        // Re-sends with the same base version, so a stale base can lead to the same result again.
        LocalStore.Current!.RequeueOutbox(item.Id, item.BaseVersion);
        RefreshCounts();
        _ = SyncNowAsync();
    }

    public async Task ResetAsync()
    {
        // Awaits the follow-up sync; if a sync is already running, this call returns without
        // starting another.
        LocalStore.Current?.Reset();
        await SyncNowAsync();
    }
}
