using Avalonia.Controls;

namespace PelvoTo.Desktop.Views;

public partial class EntityListView : UserControl
{
    public EntityListView()
    {
        InitializeComponent();
    }
}
