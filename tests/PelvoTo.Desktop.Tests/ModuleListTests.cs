/*
 * Drives the module list screens of the desktop app end to end through their view models. Most
 * tests start a stub API server for their own duration, sign a fresh MainViewModel in through
 * TestApp, navigate to a module and assert on the resulting EntityListViewModel. TestApp.SyncAsync
 * moves queued local changes to the server and back. The later tests sign in offline and work on
 * LocalStore or field view models directly. The state under test is global (LocalStore.Current,
 * SyncEngine.Instance, AppServices.Api), so each test signs in first to set it up.
 */
using System.Text.Json.Nodes;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using PelvoTo.Desktop.Services;
using PelvoTo.Desktop.ViewModels;

namespace PelvoTo.Desktop.Tests;

/// <summary>The module lists against the API stand-in: EntityListViewModel, EntityEditorViewModel and SyncEngine.</summary>
public class ModuleListTests
{
    /// <summary>
    /// Signs a new shell in, navigates by module key, and fails the test unless the page shown is
    /// an entity list, which it returns already cast.
    /// </summary>
    private static async Task<EntityListViewModel> OpenAsync(string email, string password, string module)
    {
        var shell = await TestApp.SignInAsync(new MainViewModel(), email, password);
        shell.NavigateCommand.Execute(module);
        return Assert.IsType<EntityListViewModel>(shell.CurrentPage);
    }

    /// <summary>
    /// Editor is dereferenced without a check, so this may only be called while the editor is open
    /// (after NewCommand or EditCommand). Single fails unless exactly one field has the key.
    /// </summary>
    private static FieldVm Field(EntityListViewModel list, string key) => list.Editor!.Fields.Single(f => f.Def.Key == key);

    [AvaloniaFact]
    public async Task A_list_shows_the_synced_rows_with_names_and_narrows_by_search_and_status()
    {
        // Disposing the stub server at the end of the method keeps its data from outliving this
        // test.
        await using var stub = await StubServer.StartAsync();
        var projects = await OpenAsync("owner@msasa.test", "owner-pass-1", "projects");

        Assert.Equal("3 projects", projects.CountText);
        // Cells are read by column index, so reordering a module's columns changes which text
        // these assertions compare.
        var clinic = projects.Rows.Single(r => r.Cells[0].Text.StartsWith("Borrowdale Clinic"));
        Assert.Equal("Tendai Moyo", clinic.Cells[6].Text);
        Assert.Equal("$250,000.00", clinic.Cells[4].Text);

        // Setting Search refilters at once, with no command or wait. CountText switches from "N
        // projects" to "shown of total".
        projects.Search = "ruwa logistics";
        Assert.Equal("1 of 3", projects.CountText);
        projects.Search = "";
        // The status filter stays applied when Search is set again, so the empty result at the end
        // comes from both filters together.
        projects.StatusFilter = projects.StatusOptions.Single(o => o.Value == "in_progress");
        Assert.Equal("2 of 3", projects.CountText);
        projects.Search = "warehouse";
        Assert.True(projects.IsEmpty);
    }

    [AvaloniaFact]
    public async Task A_record_created_and_edited_in_the_editor_reaches_the_server()
    {
        await using var stub = await StubServer.StartAsync();
        var vendors = await OpenAsync("owner@msasa.test", "owner-pass-1", "vendors");

        vendors.NewCommand.Execute(null);
        Field(vendors, "name").Text = "Mbare Timber";
        // A choice field is set by picking one of its Options through Selected, not by typing into
        // Text.
        Field(vendors, "category").Selected = Field(vendors, "category").Options.Single(o => o.Value == "subcontractor");
        vendors.SaveCommand.Execute(null);
        // Save only writes locally. The row carries a positive server rowVersion and no _local
        // marker only after SyncAsync has pushed it and taken the server's copy back.
        await TestApp.SyncAsync();
        var saved = LocalStore.Current!.Get("vendors", vendors.SelectedRow!.Id)!;
        Assert.True((long)saved["rowVersion"]! > 0);
        Assert.Null(saved["_local"]);
        Assert.Equal("subcontractor", (string?)saved["category"]);

        vendors.EditCommand.Execute(null);
        Field(vendors, "phone").Text = "+263 24 999 0000";
        vendors.SaveCommand.Execute(null);
        // Between Save and the next sync, the edit is pending locally, which the detail reports.
        Assert.True(vendors.DetailIsLocal);
        await TestApp.SyncAsync();

        var edited = LocalStore.Current.Get("vendors", saved["id"]!.ToString())!;
        Assert.Equal("+263 24 999 0000", (string?)edited["phone"]);
        // The server's write gives the row a new version, so the edited copy must carry a higher
        // number than the first saved one.
        Assert.True((long)edited["rowVersion"]! > (long)saved["rowVersion"]!);
        // An empty outbox shows that both the create and the edit were accepted, not left queued.
        Assert.Empty(LocalStore.Current.Outbox());
    }

    [AvaloniaFact]
    public async Task A_deleted_record_is_gone_locally_and_on_the_server()
    {
        await using var stub = await StubServer.StartAsync();
        var tools = await OpenAsync("owner@msasa.test", "owner-pass-1", "tools");
        tools.SelectedRow = tools.Rows.Single(r => r.Cells[0].Text == "Laser level");
        var id = tools.SelectedRow.Id;

        // Deleting takes two steps: AskDelete only asks for confirmation, and Delete removes the
        // row.
        tools.AskDeleteCommand.Execute(null);
        Assert.True(tools.ConfirmingDelete);
        tools.DeleteCommand.Execute(null);
        // The row leaves the list before any sync.
        Assert.DoesNotContain(tools.Rows, r => r.Id == id);
        await TestApp.SyncAsync();

        // Downloading everything again means the missing row proves the delete reached the server,
        // not just the local copy; the count text then uses the singular "1 tool".
        await SyncEngine.Instance.ResetAsync(); // download everything again
        Assert.Null(LocalStore.Current!.Get("tools", id));
        Assert.Equal("1 tool", tools.CountText);
    }

    [AvaloniaFact]
    public async Task An_online_action_changes_the_server_row_and_needs_a_connection()
    {
        await using var stub = await StubServer.StartAsync();
        var attendance = await OpenAsync("owner@msasa.test", "owner-pass-1", "attendance");
        attendance.StatusFilter = attendance.StatusOptions.Single(o => o.Value == "pending");
        attendance.SelectedRow = attendance.Rows[0];
        var id = attendance.SelectedRow.Id;
        Assert.Equal(["Approve", "Reject"], attendance.Actions.Select(a => a.Label));

        // With the client pointed at TestApp's offline address, the action can't run, and the test
        // expects only a message asking to try again when online.
        AppServices.Api.SetBaseUrl(TestApp.OfflineUrl);
        await attendance.RunActionCommand.ExecuteAsync(attendance.Actions[0]);
        Assert.Equal("\"Approve\" needs a connection to the server. Try again when you're online.", attendance.Message);

        AppServices.Api.SetBaseUrl(stub.ApiUrl);
        await attendance.RunActionCommand.ExecuteAsync(attendance.Actions[0]);
        Assert.Equal("Approve – done.", attendance.Message);
        Assert.Equal("approved", (string?)LocalStore.Current!.Get("attendance", id)!["approvalStatus"]);
        // The list reload is posted to the UI thread, so pending jobs must run before the count is
        // checked. The approved row then drops out of the pending filter, leaving 1 of 3.
        Dispatcher.UIThread.RunJobs(); // the list reloads on the UI thread
        Assert.Equal("1 of 3", attendance.CountText);
    }

    [AvaloniaFact]
    public async Task What_the_permissions_do_not_allow_is_not_offered()
    {
        await using var stub = await StubServer.StartAsync();
        var shell = await TestApp.SignInAsync(new MainViewModel(), "supervisor@msasa.test", "super-pass-1");

        shell.NavigateCommand.Execute("projects");
        var projects = Assert.IsType<EntityListViewModel>(shell.CurrentPage);
        // A row is selected so that the false CanEdit and CanDelete come from the supervisor's
        // permissions, not from having nothing selected.
        projects.SelectedRow = projects.Rows[0];
        Assert.False(projects.CanCreate);
        Assert.False(projects.CanEdit);
        Assert.False(projects.CanDelete);

        shell.NavigateCommand.Execute("attendance");
        var attendance = Assert.IsType<EntityListViewModel>(shell.CurrentPage);
        attendance.SelectedRow = attendance.Rows.First(r => (string?)r.Data["approvalStatus"] == "pending");
        Assert.False(attendance.HasActions);

        shell.NavigateCommand.Execute("tasks");
        var tasks = Assert.IsType<EntityListViewModel>(shell.CurrentPage);
        Assert.True(tasks.CanCreate);
    }

    [AvaloniaFact]
    public void Fields_are_checked_and_converted_by_their_kind()
    {
        // No server is started here; the offline sign-in is enough to build fields and use
        // LocalStore.
        TestApp.SignInOffline();
        // Builds a bare field of the given kind. Only the key differs for the email case below, so
        // the email check follows the key, not the kind.
        FieldVm Make(FieldKind kind, string key = "f") =>
            new(new FieldDef { Key = key, Label = "F", Kind = kind }, null!, new Lookups());

        var number = Make(FieldKind.Number);
        // The thousands separator is accepted: "1,250.5" becomes the number 1250.5.
        number.Text = "1,250.5";
        Assert.True(number.TryGetValue(out var n));
        Assert.Equal(1250.5, n!.GetValue<double>());

        var when = Make(FieldKind.DateTime);
        when.Text = "31/01/2026 9am";
        Assert.False(when.TryGetValue(out _));
        Assert.Equal("Use the format YYYY-MM-DD HH:mm", when.Error);
        when.Text = "2026-01-31 09:00";
        Assert.True(when.TryGetValue(out var dt));
        // The value is a date-time string. Read back as local time, it matches the typed 09:00, so
        // the text is taken as local time.
        Assert.Equal(new DateTime(2026, 1, 31, 9, 0, 0), DateTimeOffset.Parse(dt!.GetValue<string>()).LocalDateTime);

        var email = Make(FieldKind.Text, "clientEmail");
        email.Text = "client.example.com";
        Assert.False(email.TryGetValue(out _));
        Assert.Equal("Enter a valid email", email.Error);

        var date = Make(FieldKind.Date);
        date.Date = new DateTime(2026, 3, 9);
        Assert.True(date.TryGetValue(out var d));
        Assert.Equal("2026-03-09", d!.GetValue<string>());

        // An untouched optional field counts as valid and yields null rather than 0.
        var optional = Make(FieldKind.Number);
        Assert.True(optional.TryGetValue(out var none));
        Assert.Null(none);
    }

    [AvaloniaFact]
    public void A_pending_local_edit_wins_over_the_server_until_the_server_echoes_it()
    {
        TestApp.SignInOffline();
        var store = LocalStore.Current!;
        var id = Guid.NewGuid().ToString();
        store.UpsertFromServer("vendors", new JsonObject { ["id"] = id, ["name"] = "Old", ["rowVersion"] = 5 });
        // The queued update records the row's version at the time of the edit, 5, as its base.
        store.QueueChange("vendors", "update", id, new JsonObject { ["name"] = "Mine" });

        // Neither the newer server row (version 6) nor a server delete replaces the row while its
        // edit is queued. The queued change keeps base version 5.
        store.UpsertFromServer("vendors", new JsonObject { ["id"] = id, ["name"] = "Theirs", ["rowVersion"] = 6 });
        store.DeleteFromServer("vendors", id);
        Assert.Equal("Mine", (string?)store.Get("vendors", id)!["name"]);
        Assert.Equal(5L, store.Outbox().Single().BaseVersion);

        // Passing force overrides the pending edit and puts the server's values in place.
        store.UpsertFromServer("vendors", new JsonObject { ["id"] = id, ["name"] = "Theirs", ["rowVersion"] = 6 }, force: true);
        Assert.Equal("Theirs", (string?)store.Get("vendors", id)!["name"]);
    }

    [AvaloniaFact]
    public void A_finance_entry_made_by_another_module_is_read_only()
    {
        // Only the update and delete permissions are granted, so any read-only result below comes
        // from the entry's source, not from missing rights.
        TestApp.SignInOffline("finance.update", "finance.delete");
        LocalStore.Current!.UpsertFromServer("transactions", new JsonObject { ["id"] = "t1", ["description"] = "Fuel", ["sourceType"] = "petty_cash", ["rowVersion"] = 1 });
        LocalStore.Current.UpsertFromServer("transactions", new JsonObject { ["id"] = "t2", ["description"] = "Cement", ["sourceType"] = "manual", ["rowVersion"] = 2 });
        var list = new EntityListViewModel(Modules.All["finance"]);

        // t1 has sourceType petty_cash and is locked with a note, while t2 (manual) stays
        // editable.
        list.SelectedRow = list.Rows.Single(r => r.Id == "t1");
        Assert.False(list.CanEdit || list.CanDelete);
        Assert.StartsWith("This entry was created by another module", list.ReadOnlyNote);

        list.SelectedRow = list.Rows.Single(r => r.Id == "t2");
        Assert.True(list.CanEdit && list.CanDelete);
        Assert.Null(list.ReadOnlyNote);
    }
}
