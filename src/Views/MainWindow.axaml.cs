/*
 * Code-behind for the main Avalonia window, whose layout comes from its markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace PelvoTo.Desktop.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }
}
