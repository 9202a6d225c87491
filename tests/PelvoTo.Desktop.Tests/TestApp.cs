using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Headless;
using PelvoTo.Desktop;
using PelvoTo.Desktop.Models;
using PelvoTo.Desktop.Services;

[assembly: AvaloniaTestApplication(typeof(PelvoTo.Desktop.Tests.TestApp))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelvoTo.Desktop.Tests;

/// <summary>The real App on Avalonia's headless platform, with settings and local data in a temporary folder.</summary>
public static class TestApp
{
    public static readonly string Home = Path.Combine(Path.GetTempPath(), "pelvoto-tests-" + Guid.NewGuid().ToString("N"));

    [ModuleInitializer]
    internal static void UseTemporaryFolder()
    {
        Directory.CreateDirectory(Home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Home);
    }

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    /// <summary>Where nothing listens: every call fails as it does offline.</summary>
    public const string OfflineUrl = "http://127.0.0.1:9/api";

    /// <summary>A signed-in owner of a fresh company with its own empty local database, and no server.</summary>
    public static void SignInOffline(params string[] permissions)
    {
        AppServices.Api.SetBaseUrl(OfflineUrl);
        AppServices.Me = new Me
        {
            User = new MeUser { Id = Guid.NewGuid().ToString(), FirstName = "Test", LastName = "Owner" },
            Tenant = new MeTenant { Id = Guid.NewGuid().ToString(), Name = "Test Co" },
            Permissions = permissions.ToList(),
        };
        LocalStore.Open(AppServices.Me.Tenant.Id, AppServices.Me.User.Id);
    }
}
