/*
 * Drives the dashboard and profile view models through a real sign-in against StubServer, and
 * tests the typed ApiClient directly over an HttpClient whose handler can be cut. The dashboard
 * test changes server data through stub.Store and reloads. It then points the API at
 * TestApp.OfflineUrl to see the last snapshot. The client test queues mutations while the handler
 * throws, then checks they reach the server on the next successful call. Each test starts its own
 * StubServer, whose StartAsync resets the app to a signed-out state.
 */
using System.Text.Json.Nodes;
using Avalonia.Headless.XUnit;
using PelvoTo.Desktop.Services;
using PelvoTo.Desktop.Services.Api;
using PelvoTo.Desktop.ViewModels;
using ApiClient = PelvoTo.Desktop.Services.Api.ApiClient;

namespace PelvoTo.Desktop.Tests;

/// <summary>Dashboard, Profile and the typed API client against the API stand-in.</summary>
public class PagesTests
{
    [AvaloniaFact]
    public async Task The_dashboard_shows_the_server_figures_follows_a_refresh_and_shows_the_last_snapshot_offline()
    {
        await using var stub = await StubServer.StartAsync();
        var shell = await TestApp.SignInAsync(new MainViewModel(), "owner@msasa.test", "owner-pass-1");
        var dashboard = Assert.IsType<DashboardViewModel>(shell.CurrentPage);
        // The page loads asynchronously after sign-in. Until keeps running UI jobs and polling
        // until IsLoading is false.
        await TestApp.Until(() => dashboard.IsLoading ? null : dashboard);

        Assert.StartsWith("Good ", dashboard.Greeting);
        Assert.EndsWith(", Tendai. Here's what's happening across your sites.", dashboard.Greeting);
        // The four formatted figures come from the server's seed data. Comparing them as one tuple
        // shows every value when any of them differs.
        Assert.Equal(("2", "2 / 2", "0.2%", "$1,285 of $520,000"), (dashboard.ActiveProjects, dashboard.Present, dashboard.Budget, dashboard.BudgetNote));
        Assert.Equal(("2", "1"), (dashboard.PendingAttendance, dashboard.PendingPettyCash));
        Assert.Equal(7, dashboard.Bars.Count);
        Assert.Equal(2, dashboard.Projects.Count);

        // Approving one attendance record on the server as the first account should take pending
        // attendance from 2 to 1 and add one activity line after the reload.
        stub.Store.Change(stub.Store.Accounts[0], "attendance", "b5000000-0000-4000-8000-000000000001", "approved", new JsonObject { ["approvalStatus"] = "approved" });
        await dashboard.LoadCommand.ExecuteAsync(null);
        Assert.Equal("1", dashboard.PendingAttendance);
        Assert.Equal("Tendai Moyo · approved attendance", Assert.Single(dashboard.Activity).Text);

        // With the API unreachable, LoadCommand falls back to the last loaded figures.
        // PendingAttendance therefore keeps the 1 from the previous load instead of reverting to 2
        // or clearing.
        AppServices.Api.SetBaseUrl(TestApp.OfflineUrl);
        await dashboard.LoadCommand.ExecuteAsync(null);
        Assert.StartsWith("You're offline – showing figures from ", dashboard.CachedNote);
        Assert.Equal("1", dashboard.PendingAttendance);
    }

    [AvaloniaFact]
    public async Task The_profile_saves_the_details_and_checks_a_password_change()
    {
        await using var stub = await StubServer.StartAsync();
        var shell = await TestApp.SignInAsync(new MainViewModel(), "owner@msasa.test", "owner-pass-1");
        var signedIn = AppServices.Me;
        shell.NavigateCommand.Execute("profile");
        var profile = Assert.IsType<ProfileViewModel>(shell.CurrentPage);
        // Opening the page replaces AppServices.Me. Waiting for a different instance keeps that
        // refresh from overwriting the edits made below.
        await TestApp.Until(() => AppServices.Me != signedIn ? AppServices.Me : null); // its own refresh of /auth/me

        // A whitespace-only last name counts as missing, so the save is refused.
        profile.LastName = " ";
        await profile.SaveProfileCommand.ExecuteAsync(null);
        Assert.Equal("First and last name are required.", profile.ProfileError);
        profile.LastName = "Moyo-Banda";
        profile.JobTitle = "Director";
        await profile.SaveProfileCommand.ExecuteAsync(null);
        Assert.Equal("Profile saved.", profile.ProfileMessage);
        Assert.Equal("Tendai Moyo-Banda", shell.UserName);
        // Reads the stored user row to confirm both changed fields reached the server and not just
        // the view model.
        Assert.Equal(("Moyo-Banda", "Director"), ((string?)stub.Store.Get("users", AppServices.Me!.User.Id)!["lastName"], (string?)stub.Store.Get("users", AppServices.Me.User.Id)!["jobTitle"]));

        // Sets all three password fields at once and runs the command. It returns the error if one
        // is set, otherwise the success message.
        async Task<string?> Change(string? current, string? next, string? confirm)
        {
            (profile.CurrentPassword, profile.NewPassword, profile.ConfirmPassword) = (current, next, confirm);
            await profile.ChangePasswordCommand.ExecuteAsync(null);
            return profile.PasswordError ?? profile.PasswordMessage;
        }
        // The cases run in order: missing current password, too short, mismatch, then wrong
        // current password. Only the last call actually changes the password.
        Assert.Equal("Enter your current password.", await Change(null, "new-pass-123", "new-pass-123"));
        Assert.Equal("The new password must be at least 8 characters.", await Change("owner-pass-1", "short", "short"));
        Assert.Equal("The new passwords don't match.", await Change("owner-pass-1", "new-pass-123", "new-pass-124"));
        Assert.Equal("Your current password is incorrect.", await Change("not-it", "new-pass-123", "new-pass-123"));
        Assert.Equal("Password changed.", await Change("owner-pass-1", "new-pass-123", "new-pass-123"));
        // Signing in with the new password confirms the change was stored on the server.
        await AppServices.Api.LoginAsync("owner@msasa.test", "new-pass-123");
        // In this test process the updater reports that updates are unavailable and is disabled.
        Assert.Equal("Updates are only available in the installed app.", profile.Updater.StatusText);
        Assert.False(profile.Updater.IsEnabled);
    }

    /// <summary>A connection that can be cut, as when the server is down.</summary>
    private sealed class Line() : DelegatingHandler(new HttpClientHandler())
    {
        /// <summary>
        /// When true, every request fails with HttpRequestException before reaching the inner
        /// handler, as a dropped connection would.
        /// </summary>
        public bool Down { get; set; }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct) =>
            Down ? throw new HttpRequestException("The server is down.") : base.SendAsync(request, ct);
    }

    [AvaloniaFact]
    public async Task The_typed_client_queues_mutations_while_the_server_is_down_and_replays_them_all_on_the_next_call()
    {
        await using var stub = await StubServer.StartAsync();
        var line = new Line();
        var store = new OfflineStore();
        // A separate ApiClient with its own OfflineStore, so the queue drained below holds only
        // this client's requests.
        var client = new ApiClient(new HttpClient(line) { BaseAddress = new Uri(stub.ApiUrl + "/") }, store);
        var (status, body) = await client.PostRawAsync("auth/login", new { email = "owner@msasa.test", password = "owner-pass-1" });
        Assert.Equal(200, status);
        // The raw call is used so the access token can be read from the JSON login body and handed
        // to SetSession.
        client.SetSession((string)JsonNode.Parse(body)!["accessToken"]!, "");

        line.Down = true;
        var approve = await client.SendAsync<JsonNode>(HttpMethod.Post, "attendance/approve", new { ids = new[] { "b5000000-0000-4000-8000-000000000001" }, status = "approved" });
        var review = await client.SendAsync<JsonNode>(HttpMethod.Post, "petty-cash/entries/bb000000-0000-4000-8000-000000000001/review", new { status = "approved" });
        var payroll = await client.SendAsync<JsonNode>(HttpMethod.Post, "payroll/runs/b7000000-0000-4000-8000-000000000002/approve", null);
        // Each mutation sent while the line is down comes back flagged Queued instead of throwing.
        Assert.True(approve.Queued && review.Queued && payroll.Queued);

        line.Down = false;
        // The first call after the line returns replays all three queued mutations. By the time
        // the dashboard answers, it already shows attendance 1 and petty cash 0, and the stored
        // petty cash and payroll rows are approved.
        var dashboard = await client.SendAsync<JsonObject>(HttpMethod.Get, "dashboard", null);
        Assert.True(dashboard.Success);
        Assert.Equal((1, 0), ((int)dashboard.Data!["pending"]!["attendance"]!, (int)dashboard.Data["pending"]!["pettyCash"]!));
        Assert.Equal("approved", (string?)stub.Store.Get("petty_cash_entries", "bb000000-0000-4000-8000-000000000001")!["status"]);
        Assert.Equal("approved", (string?)stub.Store.Get("payroll_runs", "b7000000-0000-4000-8000-000000000002")!["status"]);

        // An already-cancelled token makes SendAsync throw. Because the drain below finds only the
        // upload, this review was not kept in the queue.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => client.SendAsync<JsonNode>(HttpMethod.Post,
            "petty-cash/entries/bb000000-0000-4000-8000-000000000001/review", new { status = "rejected" }, new CancellationToken(true)));
        line.Down = true;
        // Multipart uploads are queued as well. The queued entry keeps the method, the path and a
        // JSON body that still contains the file text.
        var upload = await client.PostMultipartAsync<JsonNode>("files", new MultipartFormDataContent { { new StringContent("site plan"), "file", "plan.txt" } });
        var queued = Assert.Single(await store.DrainAsync());
        Assert.True(upload.Queued);
        Assert.Equal(("POST", "files", true), (queued.Method, queued.Path, queued.BodyJson.Contains("site plan")));
    }
}
