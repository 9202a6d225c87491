using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Media;

namespace PelvoTo.Desktop.ViewModels;

/// <summary>One entry in the sidebar.</summary>
public partial class NavItemViewModel : ObservableObject
{
    public string Key { get; init; } = "";
    public string Label { get; init; } = "";
    /// <summary>
    /// Items built without an icon fall back to the "grid" icon.
    /// </summary>
    public Geometry Icon { get; init; } = Services.Icons.Get("grid");

    [ObservableProperty] public partial bool IsActive { get; set; }
}

/// <summary>
/// An expandable sidebar group.
/// </summary>
public partial class NavSectionViewModel : ObservableObject
{
    public string Title { get; init; } = "";
    public Geometry Icon { get; init; } = Services.Icons.Get("grid");
    /// <summary>
    /// This collection is get-only, so entries are added and removed in place and bindings see each
    /// change.
    /// </summary>
    public ObservableCollection<NavItemViewModel> Items { get; } = new();

    /// <summary>
    /// ShowDot is computed from both flags, so a change to either one must also raise ShowDot.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowDot))]
    public partial bool IsExpanded { get; set; }

    /// <summary>True when the currently active screen lives inside this group.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowDot))]
    public partial bool HasActive { get; set; }

    /// <summary>The little accent dot—shown only on a collapsed group that contains the active screen.</summary>
    public bool ShowDot => HasActive && !IsExpanded;

    [RelayCommand]
    private void Toggle() => IsExpanded = !IsExpanded;
}
