/*
 * Checks offline record editing with no server. A list view model creates and saves a vendor into
 * the local store and its outbox, and an editor refuses bad field input before anything is queued.
 * Each test calls TestApp.SignInOffline with the permission the module needs, so each starts from
 * a fresh, empty local database.
 */
using Avalonia.Headless.XUnit;
using PelvoTo.Desktop.Services;
using PelvoTo.Desktop.ViewModels;

namespace PelvoTo.Desktop.Tests;

public class OfflineEditTests
{
    [AvaloniaFact]
    public void A_record_created_offline_is_listed_as_local_and_queued_as_a_create()
    {
        TestApp.SignInOffline("vendors.create");
        var list = new EntityListViewModel(Modules.All["vendors"]);

        list.NewCommand.Execute(null);
        list.Editor!.Fields.Single(f => f.Def.Key == "name").Text = "Acme Supplies";
        list.SaveCommand.Execute(null);

        var row = Assert.Single(list.Rows);
        Assert.True(row.IsLocal);
        Assert.Equal("1 vendor", list.CountText);
        var queued = Assert.Single(LocalStore.Current!.Outbox());
        // The queued entry's RecordId must equal the listed row's Id, which ties the outbox item
        // to the local row.
        Assert.Equal(("vendors", "create", "pending", row.Id), (queued.Table, queued.Op, queued.Status, queued.RecordId));
        Assert.Equal("Acme Supplies", queued.Data!["name"]!.GetValue<string>());
    }

    [AvaloniaFact]
    public void A_required_field_left_empty_and_a_bad_number_are_refused()
    {
        TestApp.SignInOffline("finance.create");
        var editor = new EntityEditorViewModel(Modules.All["finance"], null, new Lookups());
        var amount = editor.Fields.Single(f => f.Def.Key == "amount");
        amount.Text = "twelve";

        // Save returns null when validation fails. It sets both field errors and the form-level
        // error in one pass, and nothing reaches the outbox.
        Assert.Null(editor.Save());

        Assert.Equal("Enter a number", amount.Error);
        Assert.Equal("Description is required", editor.Fields.Single(f => f.Def.Key == "description").Error);
        Assert.Equal("Please fix the highlighted fields.", editor.Error);
        Assert.Empty(LocalStore.Current!.Outbox());
    }
}
