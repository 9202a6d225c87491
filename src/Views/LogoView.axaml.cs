/*
 * Code-behind for an Avalonia user control whose content is defined in markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace PelvoTo.Desktop.Views;

public partial class LogoView : UserControl
{
    public LogoView()
    {
        InitializeComponent();
    }
}
