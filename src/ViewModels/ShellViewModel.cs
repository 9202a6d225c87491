/*
 * Drives the main application shell: a navigation menu filtered by the signed-in user's
 * permissions, the page currently shown, the theme toggle and the user badge. The constructor
 * builds the menu from Navigation.Groups and then opens "dashboard". Navigate marks the matching
 * item and section, disposes the old page if it is disposable, and creates a new page view model
 * for the key. The user-badge properties are computed from AppServices.Me and raise no change
 * events themselves, so RefreshUser raises them after profile edits.
 */
using System.Collections.ObjectModel;
using Avalonia.Media;
using PelvoTo.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace PelvoTo.Desktop.ViewModels;

public partial class ShellViewModel : ViewModelBase
{
    private readonly MainViewModel _root;

    /// <summary>
    /// Navigate in the constructor always assigns this, so the null! placeholder never survives
    /// construction.
    /// </summary>
    [ObservableProperty] private ViewModelBase _currentPage = null!;
    [ObservableProperty] private bool _isDark;

    public string UserName => AppServices.Me?.User.FullName ?? "";
    /// <summary>
    /// A missing role or tenant concatenates as empty text, so with neither present the subtitle is
    /// just " · ".
    /// </summary>
    public string UserSubtitle => AppServices.Me?.User.Role?.Name + " · " + AppServices.Me?.Tenant?.Name;
    /// <summary>
    /// Uses the first letter of each of the first two words, for example "ana maria lopez" gives
    /// "AM". An empty name gives "".
    /// </summary>
    public string Initials => string.Concat(UserName.Split(' ', StringSplitOptions.RemoveEmptyEntries).Take(2).Select(p => char.ToUpperInvariant(p[0])));

    public SyncEngine Engine => SyncEngine.Instance;
    public Updater Updater => Updater.Instance;

    public Geometry? ThemeIcon => Icons.Get(IsDark ? "sun" : "moon");
    public Geometry? ChevronIcon => Icons.Get("chevron");
    public Geometry? LogoutIcon => Icons.Get("logout");

    public ObservableCollection<NavSectionViewModel> Sections { get; } = new();

    public ShellViewModel(MainViewModel root)
    {
        _root = root;
        IsDark = AppServices.Settings.Theme == "Dark";
        foreach (var group in Navigation.Groups)
        {
            // Items the user lacks permission for are dropped here, and groups left with no items
            // are skipped entirely.
            var items = group.Items.Where(i => AppServices.Can(i.Perms)).ToList();
            if (items.Count == 0) continue;
            var section = new NavSectionViewModel { Title = group.Title, Icon = Icons.Get(group.Icon) };
            foreach (var i in items)
                section.Items.Add(new NavItemViewModel { Key = i.Key, Label = i.Label, Icon = Icons.Get(i.Icon) });
            Sections.Add(section);
        }
        Navigate("dashboard");
    }

    [RelayCommand]
    private void Navigate(string key)
    {
        // The entry is found across all groups, including items hidden by permissions. The last
        // match wins, and it only supplies the fallback placeholder label.
        NavEntry? entry = null;
        foreach (var s in Sections)
        {
            var active = false;
            foreach (var i in s.Items)
            {
                i.IsActive = i.Key == key;
                if (i.IsActive) active = true;
            }
            s.HasActive = active;
            // Only the section holding the active item stays expanded, so navigating collapses
            // every other section.
            s.IsExpanded = active;
        }
        foreach (var g in Navigation.Groups)
            foreach (var i in g.Items) if (i.Key == key) entry = i;

        (CurrentPage as IDisposable)?.Dispose();
        // Fixed keys are checked first, then module definitions become entity lists, and anything
        // else becomes a generic placeholder. The old page was disposed just above, so pages that
        // subscribe to engine events detach before they are replaced.
        CurrentPage = key switch
        {
            "dashboard" => new DashboardViewModel(),
            "sync" => new SyncViewModel(),
            "profile" => new ProfileViewModel(RefreshUser),
            "reports" => new PlaceholderViewModel("Reports", "Reports are generated live on the server and exported to PDF or Excel, so they need a connection.", "/reports"),
            "settings" => new PlaceholderViewModel("Settings", "Company profile, roles, payroll rules and categories are managed in the web app. Desktop preferences (theme, server address) are kept on this computer.", "/settings"),
            _ when Modules.All.TryGetValue(key, out var def) => new EntityListViewModel(def),
            _ => new PlaceholderViewModel(entry?.Label ?? key, "This screen is available in the web app.", null)
        };
    }

    public string UserRole => AppServices.Me?.User.Role?.Name ?? "";

    /// <summary>
    /// ProfileViewModel receives this as a callback so the badge updates after the profile changes.
    /// </summary>
    public void RefreshUser()
    {
        OnPropertyChanged(nameof(UserName));
        OnPropertyChanged(nameof(UserSubtitle));
        OnPropertyChanged(nameof(UserRole));
        OnPropertyChanged(nameof(Initials));
    }

    [RelayCommand]
    private void ToggleTheme()
    {
        IsDark = !IsDark;
        // The choice is saved to settings before it is applied, so it persists across restarts.
        AppServices.Settings.Theme = IsDark ? "Dark" : "Light";
        AppServices.Settings.Save();
        MainViewModel.ApplyTheme(AppServices.Settings.Theme);
        // ThemeIcon derives from IsDark but is not itself generated as observable, so its change
        // is raised by hand.
        OnPropertyChanged(nameof(ThemeIcon));
    }

    /// <summary>
    /// Logout is delegated to the root view model, which owns the switch away from the shell.
    /// </summary>
    [RelayCommand]
    private Task LogoutAsync() => _root.LogoutAsync();
}
