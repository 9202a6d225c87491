using System.Diagnostics.CodeAnalysis;

using Avalonia.Controls;

namespace PelvoTo.Desktop.Views;

/// <summary>My profile — personal details, password change and app update.</summary>
[ExcludeFromCodeCoverage]
public partial class ProfileView : UserControl
{
    /// <summary>
    /// Loads the paired AXAML markup; without this call the view stays empty.
    /// </summary>
    public ProfileView() => InitializeComponent();
}
