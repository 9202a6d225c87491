/*
 * Builds the controls of an entity list view in code: templates and factory methods create row
 * cells, header cells, detail pairs, editor fields and action buttons. Each builder binds to
 * property names on its item, so the controls take their data from whatever DataContext they are
 * placed under. The constructor finds the view's one ListBox and turns a double-tap on it into the
 * view model's edit command. Action buttons are the one builder that reaches back to the view's
 * own DataContext, to run a shared command with the clicked action as its parameter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data.Converters;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Media;
using PelvoTo.Desktop.Services;
using PelvoTo.Desktop.ViewModels;

namespace PelvoTo.Desktop.Views;

public partial class EntityListView : UserControl
{
    public EntityListView()
    {
        InitializeComponent();
        // Runs after InitializeComponent so the logical tree exists; Single throws
        // InvalidOperationException unless exactly one ListBox is among the descendants.
        this.GetLogicalDescendants().OfType<ListBox>().Single().DoubleTapped += OnRowDoubleTapped;
    }

    private void OnRowDoubleTapped(object? sender, TappedEventArgs e)
    {
        // Edits only when the DataContext is an EntityListViewModel with CanEdit true and the
        // command accepts a null parameter; in any other case the double-tap does nothing.
        if (DataContext is EntityListViewModel { CanEdit: true } vm && vm.EditCommand.CanExecute(null))
            vm.EditCommand.Execute(null);
    }

    private static readonly IDataTemplate TitleTemplate = new FuncDataTemplate<object>((_, _) =>
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding("Title"));
        return text;
    });

    /// <summary>
    /// FuncTemplate calls the lambda on every Build, so each header row gets its own WeightPanel
    /// instance.
    /// </summary>
    private static readonly ITemplate<Panel?> ColumnsPanelTemplate = new FuncTemplate<Panel?>(() => new WeightPanel());

    private static readonly IDataTemplate HeaderCellTemplate = new FuncDataTemplate<object>((_, _) =>
    {
        var text = new TextBlock();
        text.Classes.Add("caption");
        text.Bind(TextBlock.TextProperty, new Binding("Text"));
        text.TextTrimming = TextTrimming.CharacterEllipsis;
        return text;
    });

    /// <summary>
    /// Row cells use the same panel type as the header cells, again with a fresh instance per row.
    /// </summary>
    private static readonly ITemplate<Panel?> CellsPanelTemplate = new FuncTemplate<Panel?>(() => new WeightPanel());

    private static readonly IDataTemplate CellTemplate = new FuncDataTemplate<CellVm>((_, _) =>
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding("Text"));
        text.FontSize = 13;
        // A resource observable keeps the colour in step if the Bo.Foreground resource changes
        // after the cell is built.
        text.Bind(TextBlock.ForegroundProperty, text.GetResourceObservable("Bo.Foreground"));
        text.TextTrimming = TextTrimming.CharacterEllipsis;
        // Trimming can cut the text with an ellipsis, so the tooltip carries the full value.
        text.Bind(ToolTip.TipProperty, new Binding("Text"));
        return text;
    });

    private static readonly IDataTemplate RowTemplate = new FuncDataTemplate<object>((_, _) =>
    {
        // Column 0 is a fixed 14 pixels for the 7-pixel status dot; the cells take all remaining
        // width.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("14,*") };

        var pending = new Ellipse
        {
            Width = 7,
            Height = 7,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        pending.Bind(Shape.FillProperty, pending.GetResourceObservable("Bo.Warning"));
        // The dot shows only for rows whose IsLocal is true; other rows keep the empty 14-pixel
        // column, so cells stay aligned.
        pending.Bind(Visual.IsVisibleProperty, new Binding("IsLocal"));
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

    private static Control CreateOptionItem()
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding("Label"));
        return text;
    }

    private static Panel CreateHeaderCellsPanel() => ColumnsPanelTemplate.Build()!;

    /// <summary>
    /// Build(null) passes no data, so the Text binding resolves later from the DataContext the
    /// control is placed under.
    /// </summary>
    private static Control CreateHeaderCell() => HeaderCellTemplate.Build(null)!;

    private static Control CreateRowItem() => RowTemplate.Build(null)!;

    private static Control CreateDetailPairItem() => FieldTemplate.Build(null)!;

    /// <summary>The editor input for a FieldVm: its label, the input its kind asks for, its error.</summary>
    private static Control CreateFieldItem()
    {
        // Every input kind is created for every field, and the IsText, IsMultiline, IsDate,
        // IsSelect and IsBool flags decide which ones are visible.
        var panel = new StackPanel { Spacing = 4, Margin = new Thickness(0, 0, 0, 12) };

        var label = new TextBlock();
        label.Classes.Add("label");
        label.Bind(TextBlock.TextProperty, new Binding("Label"));
        panel.Children.Add(label);

        var text = new TextBox();
        text.Bind(TextBox.TextProperty, new Binding("Text"));
        text.Bind(TextBox.PlaceholderTextProperty, new Binding("Placeholder"));
        text.Bind(Visual.IsVisibleProperty, new Binding("IsText"));
        panel.Children.Add(text);

        var multiline = new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MinHeight = 80 };
        // Both text boxes bind the same Text property, so switching between single-line and
        // multiline input keeps the value.
        multiline.Bind(TextBox.TextProperty, new Binding("Text"));
        multiline.Bind(Visual.IsVisibleProperty, new Binding("IsMultiline"));
        panel.Children.Add(multiline);

        var date = new CalendarDatePicker { HorizontalAlignment = HorizontalAlignment.Stretch };
        date.Bind(CalendarDatePicker.SelectedDateProperty, new Binding("Date"));
        date.Bind(Visual.IsVisibleProperty, new Binding("IsDate"));
        panel.Children.Add(date);

        var select = new ComboBox
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            ItemTemplate = new FuncDataTemplate<Option>((_, _) => CreateOptionItem()),
        };
        select.Bind(ItemsControl.ItemsSourceProperty, new Binding("Options"));
        select.Bind(ComboBox.SelectedItemProperty, new Binding("Selected"));
        select.Bind(Visual.IsVisibleProperty, new Binding("IsSelect"));
        panel.Children.Add(select);

        var check = new CheckBox();
        check.Bind(ToggleButton.IsCheckedProperty, new Binding("Checked"));
        check.Bind(Visual.IsVisibleProperty, new Binding("IsBool"));
        panel.Children.Add(check);

        var error = new TextBlock();
        error.Classes.Add("error");
        error.Bind(TextBlock.TextProperty, new Binding("Error"));
        // Hides the error line when Error is null or empty, so a valid field takes no extra space.
        error.Bind(Visual.IsVisibleProperty, new Binding("Error") { Converter = StringConverters.IsNotNullOrEmpty });
        panel.Children.Add(error);

        return panel;
    }

    private static Panel CreateActionsPanel() => new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };

    private Control CreateActionItem()
    {
        var button = new Button();
        button.Bind(ContentControl.ContentProperty, new Binding("Label"));
        button.BindClass("primary", new Binding("Primary"), null);
        // The negated binding gives a button the secondary class exactly when Primary is false, so
        // primary and secondary never apply together.
        button.BindClass("secondary", new Binding("!Primary"), null);
        // The button's own DataContext is the action item, so Source = this resolves the command
        // on the view's DataContext; this is why the method is not static.
        button.Bind(Button.CommandProperty, new Binding("DataContext.RunActionCommand") { Source = this });
        // The "." path passes the action item itself, so RunActionCommand learns which action was
        // clicked.
        button.Bind(Button.CommandParameterProperty, new Binding("."));
        return button;
    }
}
