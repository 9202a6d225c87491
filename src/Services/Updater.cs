using System;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Velopack;

namespace PelvoTo.Desktop.Services;

/// <summary>
/// Checks for new versions and restarts into them. When the running build was
/// made without the updater (dev build) or is not installed, the app shows its
/// version and nothing else.
/// </summary>
public partial class Updater : ObservableObject
{
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ButtonText))]
    private string? _newVersion;
    [ObservableProperty] private bool _updateReady;
    [ObservableProperty] private string? _statusText = "Updates are only available in the installed app.";
    [ObservableProperty] private string? _lastError;
    [ObservableProperty] private bool _isChecking;

    private UpdateManager? _mgr;
    private UpdateInfo? _pending;
    private DispatcherTimer? _timer;
    /// <summary>
    /// Plain guard against overlapping checks from the timer, the delayed first run and the
    /// command. IsChecking is only for display.
    /// </summary>
    private bool _checking;

    public static Updater Instance { get; } = new();

    public string CurrentVersion => _mgr?.CurrentVersion?.ToString() ?? BuildInfo.Version;
    public string VersionText => "Version " + CurrentVersion;
    public string ButtonText => "Restart to update (" + NewVersion + ")";
    public bool IsEnabled => _mgr is not null;

    public void Start()
    {
        // An empty UpdateUrl means the build has no updater, so _mgr stays null and every command
        // returns early.
        if (string.IsNullOrWhiteSpace(BuildInfo.UpdateUrl)) return; // dev build
        try
        {
            var mgr = new UpdateManager(BuildInfo.UpdateUrl.TrimEnd('/'));
            if (!mgr.IsInstalled) return; // run via dotnet run / exe, no updating
            _mgr = mgr;
        }
        catch
        {
            return;
        }
        // These properties read _mgr, which raises no change events, so they are raised by hand
        // once it is set.
        OnPropertyChanged(nameof(CurrentVersion));
        OnPropertyChanged(nameof(VersionText));
        OnPropertyChanged(nameof(IsEnabled));
        StatusText = "Checks automatically every few hours.";
        // an update downloaded on a previous run is already waiting for a restart
        var pending = _mgr.UpdatePendingRestart;
        if (pending is not null)
        {
            NewVersion = pending.Version.ToString();
            UpdateReady = true;
        }
        _timer = new DispatcherTimer { Interval = TimeSpan.FromHours(4) };
        _timer.Tick += async (_, _) => await CheckAsync();
        _timer.Start();
        // The first check runs 15 seconds after start, then one every 4 hours.
        DispatcherTimer.RunOnce(() => CheckAsync(), TimeSpan.FromSeconds(15));
    }

    [RelayCommand]
    public async Task CheckAsync()
    {
        if (_mgr is null || _checking) return;
        // Once an update is downloaded, no more checks run until the app restarts.
        if (UpdateReady)
        {
            StatusText = "Version " + NewVersion + " is ready – restart to install it.";
            return;
        }
        _checking = true;
        IsChecking = true;
        StatusText = "Checking for updates...";
        try
        {
            var info = await _mgr.CheckForUpdatesAsync();
            if (info is null) { StatusText = $"You're up to date (checked {DateTime.Now:HH:mm})."; return; }
            StatusText = $"Downloading version {info.TargetFullRelease.Version}...";
            await _mgr.DownloadUpdatesAsync(info);
            // Kept so RestartAsync and ApplyOnExit install exactly the release just downloaded.
            _pending = info;
            NewVersion = info.TargetFullRelease.Version.ToString();
            UpdateReady = true;
            LastError = null;
            StatusText = "Version " + NewVersion + " is ready – restart to install it.";
        }
        catch (Exception ex)
        {
            LastError = ex.Message;
            StatusText = "Couldn't reach the update server. Check your connection.";
        }
        finally { _checking = false; IsChecking = false; }
    }

    [RelayCommand]
    private async Task RestartAsync()
    {
        if (_mgr is null) return;
        // Sync first so local edits go up before the restart. A failed sync is
        // ignored and the restart goes ahead.
        try { await SyncEngine.Instance.SyncNowAsync(); }
        catch { }
        // _pending is null when the update came from a previous run, so it falls back to the one
        // waiting for a restart.
        var asset = _pending?.TargetFullRelease ?? _mgr.UpdatePendingRestart;
        if (asset is null) return; // nothing downloaded, nothing to install
        _mgr.ApplyUpdatesAndRestart(asset);
    }

    /// <summary>Apply a downloaded update silently once the app has closed, without restarting it.</summary>
    public void ApplyOnExit()
    {
        // This runs while the app closes, so any failure is swallowed and the app still exits.
        try
        {
            var asset = _pending?.TargetFullRelease ?? _mgr?.UpdatePendingRestart;
            if (_mgr is not null && asset is not null)
                _mgr.WaitExitThenApplyUpdates(asset, silent: true, restart: false);
        }
        catch { }
    }
}
