/*
 * Chooses the screen the window shows through Current. At start it shows a splash and tries to
 * restore the session. It then enters the app online, or falls back to a cached identity in
 * me.json unless the session was signed out, or else shows login. Entering the app opens the local
 * store for that tenant and user, shows the shell and starts syncing. Logging out stops syncing,
 * closes the store, signs out and deletes the cache.
 */
using System.Text.Json;
using Avalonia;
using Avalonia.Styling;
using PelvoTo.Desktop.Models;
using PelvoTo.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace PelvoTo.Desktop.ViewModels;

public partial class MainViewModel : ViewModelBase
{
    [ObservableProperty] private ViewModelBase current;

    public MainViewModel()
    {
        ApplyTheme(AppServices.Settings.Theme);
        Current = new SplashViewModel();
        // The constructor returns with the splash showing while StartAsync runs in the background.
        _ = StartAsync();
    }

    private async Task StartAsync()
    {
        var restore = await AppServices.Api.TryRestoreAsync();
        if (restore == ApiClient.RestoreResult.Ok)
        {
            try { await EnterAppAsync(); return; }
            catch { /* fall through to cached offline entry */ }
        }

        // Offline entry is allowed for any restore result except SignedOut, and only when the
        // cached identity has a tenant.
        if (restore != ApiClient.RestoreResult.SignedOut && LoadCachedMe() is { Tenant: not null } cached)
        {
            AppServices.Me = cached;
            OpenWorkspace(cached);
            return;
        }
        ShowLogin();
    }

    // ----- Cached identity for offline entry ----------------------------
    private static string MeCachePath => Path.Combine(AppSettings.Folder, "me.json");

    private static Me LoadCachedMe()
    {
        try
        {
            return File.Exists(MeCachePath) ? JsonSerializer.Deserialize<Me>(File.ReadAllText(MeCachePath), ApiClient.Json) : null;
        }
        catch { return null; }
    }

    public static void SaveMeCache()
    {
        try
        {
            if (AppServices.Me != null)
                File.WriteAllText(MeCachePath, JsonSerializer.Serialize(AppServices.Me, ApiClient.Json));
        }
        catch { /* best effort */ }
    }

    private void OpenWorkspace(Me me)
    {
        LocalStore.Open(me.Tenant.Id, me.User.Id);
        Current = new ShellViewModel(this);
        SyncEngine.Instance.Start();
    }

    public void ShowLogin(string message = null) => Current = new LoginViewModel(this, message);

    public async Task EnterAppAsync()
    {
        AppServices.Me = await AppServices.Api.GetAsync<Me>("/auth/me");
        // Accounts without a tenant are signed out before any cache is saved or local store is
        // opened.
        if (AppServices.Me.Tenant == null)
        {
            await AppServices.Api.LogoutAsync();
            ShowLogin("The desktop app is for company accounts. Use the web app for platform administration.");
            return;
        }
        SaveMeCache();
        OpenWorkspace(AppServices.Me);
    }

    /// Local data is per-account, so signing out closes this account's DB.
    public async Task LogoutAsync()
    {
        SyncEngine.Instance.Stop();
        // The pending count is read before the store is closed so the login screen can report
        // unsynced changes. With no store open, it counts as zero.
        var pending = LocalStore.Current?.OutboxCounts().Pending ?? 0;
        LocalStore.Close();
        await AppServices.Api.LogoutAsync();
        AppServices.Me = null;
        // Deleting the cache keeps the next start from entering offline as this account.
        try { File.Delete(MeCachePath); } catch { }
        ShowLogin(pending > 0 ? $"{pending} unsynced change(s) are kept on this computer and will sync next time you sign in." : null);
    }

    public static void ApplyTheme(string theme)
    {
        if (Application.Current != null)
            Application.Current.RequestedThemeVariant = theme == "Dark" ? ThemeVariant.Dark : ThemeVariant.Light;
    }
}

public sealed class SplashViewModel : ViewModelBase;
