using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using PelvoTo.Desktop.ViewModels;

namespace PelvoTo.Desktop.Views;

public partial class EntityListView : UserControl
{
    public EntityListView()
    {
        AvaloniaXamlLoader.Load(this);
    }

    private async void OnTilePressed(object? sender, PointerPressedEventArgs e)
    {
        if (sender is Border { DataContext: QueueItemViewModel item })
        {
            if (DataContext is EntityListViewModel vm)
            {
                await vm.OpenCommand.ExecuteAsync(item);
            }
        }
    }
}
