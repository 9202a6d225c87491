/*
 * Code-behind whose constructor only loads the view's compiled markup.
 */
using Avalonia.Controls;

namespace PelvoTo.Desktop.Views;

public partial class ShellView : UserControl
{
    public ShellView()
    {
        InitializeComponent();
    }
}
