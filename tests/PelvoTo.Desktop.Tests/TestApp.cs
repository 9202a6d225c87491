using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using Avalonia;
using Avalonia.Headless;
using Avalonia.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using PelvoTo.Api;
using PelvoTo.Desktop;
using PelvoTo.Desktop.Models;
using PelvoTo.Desktop.Services;
using PelvoTo.Desktop.ViewModels;

[assembly: AvaloniaTestApplication(typeof(PelvoTo.Desktop.Tests.TestApp))]
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelvoTo.Desktop.Tests;

/// <summary>
/// The real App on Avalonia's headless platform. Each test starts with its own settings folder (AppSettings.Folder
/// follows XDG_CONFIG_HOME), so settings, the saved session and local data never leak between tests.
/// </summary>
public static class TestApp
{
    /// <summary>
    /// One temporary root per test run, with a new subfolder per test under it.
    /// </summary>
    private static readonly string Root = Path.Combine(Path.GetTempPath(), "pelvoto-tests-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// Runs before any test code, so even the first App start reads settings from a temporary
    /// folder and never from the user's own.
    /// </summary>
    [ModuleInitializer]
    internal static void UseTemporaryFolder() => NewFolder();

    private static void NewFolder() =>
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, Guid.NewGuid().ToString("N")));

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    /// <summary>Where nothing listens: every call fails as it does offline.</summary>
    public const string OfflineUrl = "http://127.0.0.1:9/api";

    /// <summary>Signed out, no local data, a new settings folder, and the API pointed at <paramref name="apiUrl"/>.</summary>
    public static void Reset(string apiUrl)
    {
        // Stop syncing and close the local database before switching folders, so nothing from the
        // last test is still writing or open.
        SyncEngine.Instance.Stop();
        LocalStore.Close();
        AppServices.Me = null;
        NewFolder();
        // Both the saved setting and the live client are changed, so either path sees the new
        // address.
        AppServices.Settings.ApiUrl = apiUrl;
        AppServices.Api.SetBaseUrl(apiUrl);
    }

    /// <summary>A signed-in user of a fresh company with its own empty local database, and no server.</summary>
    public static void SignInOffline(params string[] permissions)
    {
        Reset(OfflineUrl);
        AppServices.Me = new Me
        {
            User = new MeUser { Id = Guid.NewGuid().ToString(), FirstName = "Test", LastName = "Owner" },
            Tenant = new MeTenant { Id = Guid.NewGuid().ToString(), Name = "Test Co" },
            Permissions = permissions.ToList(),
        };
        // New tenant and user ids on every call mean the database opened here is never one an
        // earlier test filled.
        LocalStore.Open(AppServices.Me.Tenant.Id, AppServices.Me.User.Id);
    }

    /// <summary>Signs in through the sign-in screen as the app does; returns the shell it opens.</summary>
    public static async Task<ShellViewModel> SignInAsync(MainViewModel main, string email, string password)
    {
        var login = await Until(() => main.Current as LoginViewModel);
        login.Email = email;
        login.Password = password;
        await login.LoginCommand.ExecuteAsync(null);
        // Sign-in must already have switched to the shell when the command finishes.
        var shell = Assert.IsType<ShellViewModel>(main.Current);
        // Tests start after the first sync, with pulled data in the local store.
        await SyncAsync();
        return shell;
    }

    /// <summary>Runs a sync to its end, after any sync already under way.</summary>
    public static async Task SyncAsync()
    {
        // Waiting first makes the next call a run of its own instead of one that overlaps the sync
        // already under way.
        await Until(() => SyncEngine.Instance.IsSyncing ? null : "idle");
        await SyncEngine.Instance.SyncNowAsync();
        // Applies UI-thread updates posted by the sync, such as status text and lists, before the
        // test reads them.
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>Waits (running the UI thread's jobs) until <paramref name="probe"/> gives a value.</summary>
    public static async Task<T> Until<T>(Func<T?> probe) where T : class
    {
        // 500 tries with a 20 ms pause each give roughly ten seconds before the timeout.
        for (var i = 0; i < 500; i++)
        {
            Dispatcher.UIThread.RunJobs();
            if (probe() is { } value) return value;
            await Task.Delay(20);
        }
        // The engine's state is included to show where the app stopped.
        throw new TimeoutException($"The app did not get there in time. syncing={SyncEngine.Instance.IsSyncing} online={SyncEngine.Instance.IsOnline} err={SyncEngine.Instance.LastError}");
    }
}

/// <summary>The API stand-in from stubs/, started in this process on a free loopback port.</summary>
public sealed class StubServer : IAsyncDisposable
{
    private readonly WebApplication _app;

    public string ApiUrl { get; }

    /// <summary>The stand-in's data, to look at what reached the server.</summary>
    public Store Store => _app.Services.GetRequiredService<Store>();

    /// <summary>Another client's change: an update or delete pushed as the owner on the row's current version.</summary>
    public JsonObject PushAsOwner(string op, string table, string id, JsonObject? data = null) =>
        Store.Push(Store.Accounts[0], new JsonObject
        {
            ["id"] = Guid.NewGuid().ToString(), ["table"] = table, ["op"] = op, ["recordId"] = id,
            ["baseVersion"] = (long?)Store.Get(table, id)?["rowVersion"], ["data"] = data,
        });

    private StubServer(WebApplication app, string apiUrl) => (_app, ApiUrl) = (app, apiUrl);

    /// <summary>Starts a stand-in with its seed data and points the app at it, signed out.</summary>
    public static async Task<StubServer> StartAsync(params string[] args)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var url = $"http://127.0.0.1:{port}";
        // Extra arguments such as "--PageSize" follow the address.
        var app = StubApi.Build(["--urls", url, .. args]);
        await app.StartAsync();
        TestApp.Reset(url + "/api");
        return new StubServer(app, url + "/api");
    }

    public async ValueTask DisposeAsync() => await _app.DisposeAsync();
}
