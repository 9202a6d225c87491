using Avalonia.Controls;

namespace PelvoTo.Desktop.Views;

/// <summary>
/// Generic "lives in the web app" page.
/// </summary>
public partial class PlaceholderView : UserControl
{
    public PlaceholderView()
    {
        // Loads the paired XAML; named controls stay null until this runs.
        InitializeComponent();
    }
}
