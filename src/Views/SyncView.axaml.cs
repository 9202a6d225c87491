/*
 * Avalonia user control whose layout comes from its paired markup file.
 */
using Avalonia.Controls;

namespace PelvoTo.Desktop.Views;

public partial class SyncView : UserControl
{
    public SyncView()
    {
        // Builds the markup-defined child controls; named elements are unset before this call.
        InitializeComponent();
    }
}
