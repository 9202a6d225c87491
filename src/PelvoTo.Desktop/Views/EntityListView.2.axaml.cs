using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using PelvoTo.Desktop.ViewModels;

namespace PelvoTo.Desktop.Views;

public partial class EntityListView : UserControl
{
    public EntityListView() => InitializeComponent();

    private void OnRowDoubleTapped(object? sender, TappedEventArgs e)
    {
        if (DataContext is EntityListViewModel vm && vm.EditSelectedCommand.CanExecute(null))
            vm.EditSelectedCommand.Execute(null);
    }

    private static readonly IDataTemplate TitleTemplate = new FuncDataTemplate<object>((_, _) =>
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding("Title"));
        return text;
    });

    private static readonly ITemplate<Panel?> ColumnsPanelTemplate = new FuncTemplate<Panel?>(() => new WeightPanel());

    private static readonly IDataTemplate HeaderCellTemplate = new FuncDataTemplate<object>((_, _) =>
    {
        var text = new TextBlock();
        text.Classes.Add("caption");
        text.Bind(TextBlock.TextProperty, new Binding("Text"));
        text.TextTrimming = TextTrimming.CharacterEllipsis;
        return text;
    });

    private static readonly ITemplate<Panel?> CellsPanelTemplate = new FuncTemplate<Panel?>(() => new WeightPanel());

    private static readonly IDataTemplate CellTemplate = new FuncDataTemplate<CellVm>((_, _) =>
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding("Text"));
        text.FontSize = 13;
        text.Bind(TextBlock.ForegroundProperty, text.GetResourceObservable("Bo.Foreground"));
        text.TextTrimming = TextTrimming.CharacterEllipsis;
        text.Bind(ToolTip.TipProperty, new Binding("Text"));
        return text;
    });

    private static readonly IDataTemplate RowTemplate = new FuncDataTemplate<object>((_, _) =>
    {
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("14,*") };

        var pending = new Ellipse
        {
            Width = 7,
            Height = 7,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        pending.Bind(Shape.FillProperty, pending.GetResourceObservable("Bo.Warning"));
        pending.Bind(Visual.IsVisibleProperty, new Binding("IsPendingSync"));
        ToolTip.SetTip(pending, "Saved on this computer – waiting to sync");
        grid.Children.Add(pending);

        var cells = new ItemsControl();
        Grid.SetColumn(cells, 1);
        cells.Bind(ItemsControl.ItemsSourceProperty, new Binding("Cells"));
        cells.ItemsPanel = CellsPanelTemplate;
        cells.ItemTemplate = CellTemplate;
        grid.Children.Add(cells);

        return grid;
    });

    private static readonly IDataTemplate FieldTemplate = new FuncDataTemplate<object>((_, _) =>
    {
        var panel = new StackPanel
        {
            Spacing = 2,
            Margin = new Thickness(0, 0, 0, 12)
        };

        var label = new TextBlock();
        label.Classes.Add("caption");
        label.Bind(TextBlock.TextProperty, new Binding("Label"));
        panel.Children.Add(label);

        var value = new TextBlock();
        value.Bind(TextBlock.TextProperty, new Binding("Value"));
        value.FontSize = 14;
        value.Bind(TextBlock.ForegroundProperty, value.GetResourceObservable("Bo.Foreground"));
        value.TextWrapping = TextWrapping.Wrap;
        panel.Children.Add(value);

        return panel;
    });
}
