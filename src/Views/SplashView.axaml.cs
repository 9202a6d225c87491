/*
 * Avalonia user control whose code-behind only loads its markup-defined content.
 */
using Avalonia.Controls;

namespace PelvoTo.Desktop.Views;

public partial class SplashView : UserControl
{
    public SplashView()
    {
        // Builds the control tree from the paired markup file.
        InitializeComponent();
    }
}
