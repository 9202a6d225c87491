/*
 * Creates an Avalonia user control whose content comes from its paired markup file.
 */
namespace PelvoTo.Desktop.Views;

public partial class LoginView : Avalonia.Controls.UserControl
{
    public LoginView()
    {
        // Loads the markup; the control is empty until this has run.
        InitializeComponent();
    }
}
