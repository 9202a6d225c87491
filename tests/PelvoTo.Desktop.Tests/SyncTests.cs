/*
 * Tests SyncEngine's push, pull and conflict handling, and the SyncViewModel that lists waiting
 * changes and issues, all against StubServer. ConflictAsync builds each conflict in three steps:
 * queue a local tools update while offline, push another change to the same row as the owner, then
 * go back online and sync so exactly one issue appears. SyncViewModel's Keep and Discard commands
 * decide whether the local change is resent or the server row wins. The last test runs the server
 * with a page size of 4 so pulls must span several pages.
 */
using System.Text.Json.Nodes;
using Avalonia.Headless.XUnit;
using PelvoTo.Desktop.Services;
using PelvoTo.Desktop.ViewModels;

namespace PelvoTo.Desktop.Tests;

/// <summary>SyncEngine and the Sync &amp; offline page against the API stand-in.</summary>
public class SyncTests
{
    /// <summary>
    /// A seeded tools row, named Laser level, edited from both sides in these tests.
    /// </summary>
    private const string LaserLevel = "be000000-0000-4000-8000-000000000002";

    private static Task<ShellViewModel> OwnerAsync() => TestApp.SignInAsync(new MainViewModel(), "owner@msasa.test", "owner-pass-1");

    /// <summary>An edit made offline, then a change to the same row by another client, then back online.</summary>
    private static async Task<SyncIssueViewModel> ConflictAsync(StubServer stub, string op, JsonObject? mine, JsonObject? theirs)
    {
        // Going offline first stops the queued change from being sent before the other client's
        // change lands on the same row.
        AppServices.Api.SetBaseUrl(TestApp.OfflineUrl);
        SyncEngine.Instance.Queue("tools", "update", LaserLevel, mine);
        stub.PushAsOwner(op, "tools", LaserLevel, theirs);
        AppServices.Api.SetBaseUrl(stub.ApiUrl);
        await TestApp.SyncAsync();
        // Each new SyncViewModel reads the current issues. Single requires that exactly one came
        // back.
        return Assert.Single(new SyncViewModel().Issues);
    }

    [AvaloniaFact]
    public async Task A_change_made_here_is_pushed_at_once_and_one_made_elsewhere_is_pulled()
    {
        await using var stub = await StubServer.StartAsync();
        await OwnerAsync();

        var id = Guid.NewGuid().ToString();
        SyncEngine.Instance.Queue("vendors", "create", id, new JsonObject { ["name"] = "Pushed On Write" });
        // No sync is run here. Queueing while online pushes on its own, so the test polls the
        // server until the row appears.
        await TestApp.Until(() => stub.Store.Get("vendors", id));

        // Another client's change reaches the local store only after a sync pulls it. The status
        // text then reads as just synced.
        stub.PushAsOwner("update", "tools", LaserLevel, new JsonObject { ["status"] = "maintenance" });
        await TestApp.SyncAsync();
        Assert.Equal("maintenance", (string?)LocalStore.Current!.Get("tools", LaserLevel)!["status"]);
        Assert.Equal("Synced just now", SyncEngine.Instance.StatusText);
    }

    [AvaloniaFact]
    public async Task A_conflict_shows_both_versions_and_is_resolved_by_keeping_mine_or_using_the_server_row()
    {
        await using var stub = await StubServer.StartAsync();
        await OwnerAsync();

        // The local side holds fair and the server holds poor. Condition is the only field
        // compared, and it differs.
        var issue = await ConflictAsync(stub, "update", new JsonObject { ["condition"] = "fair" }, new JsonObject { ["condition"] = "poor" });
        Assert.Equal(("Keep my version", "Use server version"), (issue.KeepLabel, issue.DiscardLabel));
        var diff = Assert.Single(issue.Fields);
        Assert.Equal(("condition", "fair", "poor", true), (diff.Field, diff.Mine, diff.Server, diff.Differs));
        Assert.Equal("1 change need review", SyncEngine.Instance.StatusText);

        // Keep resends the local version, so after a sync the server row holds fair.
        new SyncViewModel().KeepCommand.Execute(issue);
        await TestApp.SyncAsync();
        Assert.Equal("fair", (string?)stub.Store.Get("tools", LaserLevel)!["condition"]);

        issue = await ConflictAsync(stub, "update", new JsonObject { ["condition"] = "good" }, new JsonObject { ["condition"] = "damaged" });
        // Discard applies the server row locally and drops the outbox entry straight away, with no
        // sync run.
        new SyncViewModel().DiscardCommand.Execute(issue);
        Assert.Equal("damaged", (string?)LocalStore.Current!.Get("tools", LaserLevel)!["condition"]);
        Assert.Empty(LocalStore.Current.Outbox());
    }

    [AvaloniaFact]
    public async Task A_record_deleted_on_the_server_under_a_local_edit_can_be_recreated_with_my_version()
    {
        await using var stub = await StubServer.StartAsync();
        await OwnerAsync();

        // A server delete under a local edit gives an issue whose keep label offers to recreate
        // the record.
        var issue = await ConflictAsync(stub, "delete", new JsonObject { ["condition"] = "fair" }, null);
        Assert.Equal("Recreate with my version", issue.KeepLabel);

        new SyncViewModel().KeepCommand.Execute(issue);
        // Two syncs run before checking. The recreated server row keeps the seeded name alongside
        // the local condition, and the local copy remains with an empty outbox.
        await TestApp.SyncAsync();
        await TestApp.SyncAsync();

        Assert.Equal(("Laser level", "fair"), ((string?)stub.Store.Get("tools", LaserLevel)!["name"], (string?)stub.Store.Get("tools", LaserLevel)!["condition"]));
        Assert.NotNull(LocalStore.Current!.Get("tools", LaserLevel));
        Assert.Empty(LocalStore.Current.Outbox());
    }

    [AvaloniaFact]
    public async Task A_change_the_server_refuses_shows_its_message_and_can_be_retried_or_discarded()
    {
        await using var stub = await StubServer.StartAsync();
        await OwnerAsync();
        // The server refuses this update for the owner. The refusal becomes an issue carrying the
        // server's message, labelled Retry and Discard my change.
        SyncEngine.Instance.Queue("payroll_runs", "update", "b7000000-0000-4000-8000-000000000002", new JsonObject { ["status"] = "paid" });
        await TestApp.SyncAsync();
        var sync = new SyncViewModel();
        var issue = Assert.Single(sync.Issues);
        Assert.Equal(("Retry", "Discard my change", "You don't have permission to update payroll runs."), (issue.KeepLabel, issue.DiscardLabel, issue.Message));

        // Retry sends the change again. The server still refuses, so one issue remains.
        sync.KeepCommand.Execute(issue);
        await TestApp.SyncAsync();
        issue = Assert.Single(sync.Issues);

        // Discarding removes both the issue and its outbox entry.
        sync.DiscardCommand.Execute(issue);
        Assert.Empty(sync.Issues);
        Assert.Empty(LocalStore.Current!.Outbox());
    }

    [AvaloniaFact]
    public async Task The_sync_page_lists_waiting_changes_and_re_downloading_keeps_them()
    {
        await using var stub = await StubServer.StartAsync();
        await OwnerAsync();
        AppServices.Api.SetBaseUrl(TestApp.OfflineUrl);
        SyncEngine.Instance.Queue("tools", "update", LaserLevel, new JsonObject { ["condition"] = "fair" });
        var sync = new SyncViewModel();
        // The queued change shows in Pending right away, before any sync has run.
        Assert.Equal("Tool · Laser level", Assert.Single(sync.Pending).Title);

        // Waits for any sync still under way to finish while offline, before the server is
        // switched back.
        await TestApp.Until(() => SyncEngine.Instance.IsSyncing ? null : "idle");

        AppServices.Api.SetBaseUrl(stub.ApiUrl);
        // Reset re-downloads the data but keeps the waiting change. The change still reaches the
        // server, and the local store holds all three projects again.
        await sync.ResetCommand.ExecuteAsync(null);

        Assert.Equal(3, LocalStore.Current!.Count("projects"));
        Assert.Equal("fair", (string?)stub.Store.Get("tools", LaserLevel)!["condition"]);
    }

    [AvaloniaFact]
    public async Task Pull_pages_through_everything_re_reads_an_overlap_below_the_cursor_and_a_full_resync_prunes()
    {
        // With a page size of 4, the supervisor's first pull spans several pages. The saved cursor
        // must end at the latest value the server store reports.
        await using var stub = await StubServer.StartAsync("--PageSize", "4");
        var shell = await TestApp.SignInAsync(new MainViewModel(), "supervisor@msasa.test", "super-pass-1");
        var store = LocalStore.Current!;
        Assert.Equal(3, store.Count("projects"));
        Assert.Equal(2, store.Count("tools"));
        Assert.Equal(stub.Store.Pull(0, 1)["latest"]!.GetValue<long>().ToString(), store.GetMeta("sync.cursor"));

        // 600 updates to one tool move the cursor far ahead. The local tool row then sits in the
        // overlap just below the cursor, while the project sits far below it.
        for (var i = 0; i < 600; i++) stub.PushAsOwner("update", "tools", LaserLevel, new JsonObject { ["notes"] = $"service {i}" });
        await TestApp.SyncAsync();
        store.DeleteFromServer("tools", LaserLevel, force: true);          // within the overlap below the cursor
        store.DeleteFromServer("projects", "b2000000-0000-4000-8000-000000000003", force: true); // far below it
        // This vendor row exists only locally, and the server refuses this create. A full resync
        // must remove the first and keep the second.
        store.UpsertFromServer("vendors", new JsonObject { ["id"] = "gone", ["name"] = "Gone", ["rowVersion"] = 3 });
        SyncEngine.Instance.Queue("vendors", "create", "mine", new JsonObject { ["name"] = "Not allowed to sync" }); // refused: stays local
        await TestApp.SyncAsync();
        // The normal sync re-reads the overlap below the cursor, which restores the tool but not
        // the older project, so projects stay at 2.
        Assert.NotNull(store.Get("tools", LaserLevel));
        Assert.Equal(2, store.Count("projects"));

        // Backdating sync.lastFull by eight days makes the next sync a full resync. It restores
        // the third project, prunes the local-only vendor and keeps the refused local create.
        store.SetMeta("sync.lastFull", DateTime.UtcNow.AddDays(-8).ToString("o"));
        await TestApp.SyncAsync();
        Assert.Equal(3, store.Count("projects"));
        Assert.Null(store.Get("vendors", "gone"));
        Assert.NotNull(store.Get("vendors", "mine"));
    }
}
