/*
 * Exercises startup, sign-in validation, the permission-driven sidebar, the theme setting and
 * sign-out through MainViewModel. Every test except the theme one runs against its own StubServer;
 * the theme test uses an offline sign-in. Some tests build a second MainViewModel to see what a
 * fresh start restores from the session saved by the first. Pointing the API at TestApp.OfflineUrl
 * mid-test cuts the server while local state stays in place.
 */
using Avalonia.Headless.XUnit;
using PelvoTo.Desktop.Services;
using PelvoTo.Desktop.ViewModels;

namespace PelvoTo.Desktop.Tests;

/// <summary>Start, sign in, the shell, theme and sign out, through MainViewModel as the app joins them.</summary>
public class SessionTests
{
    [AvaloniaFact]
    public async Task Start_opens_sign_in_then_restores_the_saved_session_and_falls_back_to_the_cached_identity_offline()
    {
        await using var stub = await StubServer.StartAsync();
        var first = new MainViewModel();
        // Signing in saves the session. The next MainViewModel, started in the same settings
        // folder, is expected to go straight to the shell without the sign-in screen.
        await TestApp.SignInAsync(first, "owner@msasa.test", "owner-pass-1");

        var restored = new MainViewModel();
        await TestApp.Until(() => restored.Current as ShellViewModel);

        // Even with the server unreachable, a fresh start still reaches the shell from the cached
        // identity, and the sync engine then reports Offline.
        AppServices.Api.SetBaseUrl(TestApp.OfflineUrl);
        var offline = new MainViewModel();
        var shell = await TestApp.Until(() => offline.Current as ShellViewModel);
        await TestApp.SyncAsync();
        Assert.Equal("Offline", shell.Engine.StatusText);
    }

    [AvaloniaFact]
    public async Task Sign_in_refuses_empty_fields_a_bad_address_an_unreachable_server_a_wrong_password_and_an_account_with_no_company()
    {
        await using var stub = await StubServer.StartAsync();
        var main = new MainViewModel();
        var login = await TestApp.Until(() => main.Current as LoginViewModel);

        // Each failure leaves the sign-in screen in place, so one LoginViewModel checks the errors
        // in turn. The order is empty fields, address, reachability, credentials, then company.
        await login.LoginCommand.ExecuteAsync(null);
        Assert.Equal("Enter your email and password.", login.Error);

        login.Email = "owner@msasa.test";
        login.Password = "wrong-password";
        // The password is already wrong here, yet the address error is the one reported, so the
        // URL is checked first. A bad address also reveals the server field.
        login.ServerUrl = "not a url";
        await login.LoginCommand.ExecuteAsync(null);
        Assert.Equal("Server address isn't a valid URL.", login.Error);
        Assert.True(login.ShowServer);

        login.ServerUrl = TestApp.OfflineUrl;
        await login.LoginCommand.ExecuteAsync(null);
        Assert.StartsWith($"Can't reach the server at {TestApp.OfflineUrl}.", login.Error);

        // Only now can the server answer, so the wrong password is what surfaces.
        login.ServerUrl = stub.ApiUrl;
        await login.LoginCommand.ExecuteAsync(null);
        Assert.Equal("Wrong email or password.", login.Error);

        // This account passes the credential check but is refused by the app. The app returns to
        // the sign-in screen with an explanation, and SecureStore holds no session.
        login.Email = "admin@pelvoto.test";
        login.Password = "admin-pass-1";
        await login.LoginCommand.ExecuteAsync(null);
        var signedOut = Assert.IsType<LoginViewModel>(main.Current);
        Assert.StartsWith("The desktop app is for company accounts.", signedOut.Error);
        Assert.Null(SecureStore.Load());
    }

    [AvaloniaFact]
    public async Task The_sidebar_shows_only_what_the_permissions_allow_and_follows_the_active_page()
    {
        await using var stub = await StubServer.StartAsync();
        var owner = await TestApp.SignInAsync(new MainViewModel(), "owner@msasa.test", "owner-pass-1");
        // The owner gets these six sections in this order.
        Assert.Equal(["Menu", "People", "Finance", "Supply", "Insights", "General"], owner.Sections.Select(s => s.Title));
        Assert.IsType<DashboardViewModel>(owner.CurrentPage);

        // Reset signs out and gives a fresh settings folder on the same server, so the
        // supervisor's sign-in starts clean.
        TestApp.Reset(stub.ApiUrl);
        var supervisor = await TestApp.SignInAsync(new MainViewModel(), "supervisor@msasa.test", "super-pass-1");
        var dashboard = Assert.IsType<DashboardViewModel>(supervisor.CurrentPage);
        await TestApp.Until(() => dashboard.IsLoading ? null : dashboard);
        // The money figures show a dash while the project count still loads.
        Assert.Equal(("2", "–", "–"), (dashboard.ActiveProjects, dashboard.Expenses, dashboard.Budget)); // no finance view
        Assert.Equal(["Menu", "People", "Supply", "Insights", "General"], supervisor.Sections.Select(s => s.Title));
        var keys = supervisor.Sections.SelectMany(s => s.Items).Select(i => i.Key).ToList();
        Assert.DoesNotContain("payroll", keys);
        Assert.DoesNotContain("team", keys);
        Assert.DoesNotContain("reports", keys);

        // Navigating marks the matching sidebar item as active.
        supervisor.NavigateCommand.Execute("vendors");
        var supply = supervisor.Sections.Single(s => s.Title == "Supply");
        Assert.True(supply.Items.Single(i => i.Key == "vendors").IsActive);
        Assert.IsType<EntityListViewModel>(supervisor.CurrentPage);
        // Collapsing the section that holds the active item turns on ShowDot.
        supply.ToggleCommand.Execute(null);
        Assert.True(supply.ShowDot);

        supervisor.NavigateCommand.Execute("settings");
        // Settings opens a placeholder titled Settings with HasWeb set, rather than its own page
        // type.
        var settings = Assert.IsType<PlaceholderViewModel>(supervisor.CurrentPage);
        Assert.Equal("Settings", settings.Title);
        Assert.True(settings.HasWeb);

        supervisor.NavigateCommand.Execute("profile");
        Assert.IsType<ProfileViewModel>(supervisor.CurrentPage);
        // After moving to the profile, the Supply section no longer reports an active item.
        Assert.False(supply.HasActive);
    }

    [AvaloniaFact]
    public void The_theme_is_saved_in_the_settings_file()
    {
        TestApp.SignInOffline();
        var shell = new ShellViewModel(new MainViewModel());
        var before = shell.IsDark;

        shell.ToggleThemeCommand.Execute(null);

        Assert.Equal(!before, shell.IsDark);
        Assert.Equal(before ? "Light" : "Dark", AppSettings.Load().Theme);
    }

    [AvaloniaFact]
    public async Task Sign_out_keeps_an_unsynced_change_and_the_next_sign_in_pushes_it()
    {
        await using var stub = await StubServer.StartAsync();
        var main = new MainViewModel();
        await TestApp.SignInAsync(main, "owner@msasa.test", "owner-pass-1");
        // Going offline before the edit keeps the vendor create in the outbox. The sync that
        // follows cannot push it.
        AppServices.Api.SetBaseUrl(TestApp.OfflineUrl);
        var vendors = new EntityListViewModel(Modules.All["vendors"]);
        vendors.NewCommand.Execute(null);
        vendors.Editor!.Fields.Single(f => f.Def.Key == "name").Text = "Offline Timber Co";
        vendors.SaveCommand.Execute(null);
        await TestApp.SyncAsync();

        // Signing out closes the local store, but the waiting change is kept, and the sign-in
        // screen reports how many changes are waiting.
        await main.LogoutAsync();

        var login = Assert.IsType<LoginViewModel>(main.Current);
        Assert.Equal("1 unsynced change(s) are kept on this computer and will sync next time you sign in.", login.Error);
        Assert.Null(LocalStore.Current);
        AppServices.Api.SetBaseUrl(stub.ApiUrl);
        // Signing in again with the server back reopens the store and pushes the kept create. The
        // outbox empties, and the vendor returns from the server with a rowVersion above zero.
        await TestApp.SignInAsync(main, "owner@msasa.test", "owner-pass-1");
        Assert.Empty(LocalStore.Current!.Outbox());
        Assert.Contains(LocalStore.Current.All("vendors"), v => (string?)v["name"] == "Offline Timber Co" && (long)v["rowVersion"]! > 0);
    }
}
