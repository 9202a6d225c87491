/*
 * Code-behind for the dashboard view, which only loads its markup.
 */
using Avalonia.Controls;

namespace PelvoTo.Desktop.Views;

public partial class DashboardView : UserControl
{
    public DashboardView()
    {
        InitializeComponent();
    }
}
