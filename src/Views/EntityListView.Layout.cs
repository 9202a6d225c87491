/*
 * Builds the entity list screen in code: a header, search and status filter, a message banner, a
 * table, and a side panel that flags switch between detail and edit.
 */
using System;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using PelvoTo.Desktop.Services;
using PelvoTo.Desktop.ViewModels;

namespace PelvoTo.Desktop.Views;

public partial class EntityListView : UserControl
{
    /// <summary>
    /// The detail and edit panes share cells, so ShowDetail and IsEditing pick which shows. Delete
    /// takes two clicks, gated by ConfirmingDelete.
    /// </summary>
    private void InitializeComponent()
    {
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("table").Descendant().OfType<ListBoxItem>())
        {
            Setters =
            {
                new Setter(TemplatedControl.PaddingProperty, new Thickness(12, 11)),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(8)),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 1)),
            }
        });
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("table").Descendant().OfType<ListBoxItem>().Class(":selected")
            .Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"))
        {
            Setters = { new Setter(ContentPresenter.BackgroundProperty, new DynamicResourceExtension("Bo.Accent")) }
        });
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("table").Descendant().OfType<ListBoxItem>().Class(":pointerover")
            .Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"))
        {
            Setters = { new Setter(ContentPresenter.BackgroundProperty, new DynamicResourceExtension("Bo.Muted")) }
        });
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("table"))
        {
            Setters = { new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent) }
        });
        Styles.Add(new Style(x => Selectors.Or(x.OfType<ComboBox>(), x.OfType<CalendarDatePicker>()))
        {
            Setters =
            {
                new Setter(Layoutable.MinHeightProperty, 40d),
                new Setter(TemplatedControl.CornerRadiusProperty, new DynamicResourceExtension("Bo.RadiusMd")),
                new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("Bo.Card")),
                new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("Bo.Input")),
            }
        });

        Content = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,*"),
            Children =
            {
                new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                    Children =
                    {
                        new StackPanel
                        {
                            Children =
                            {
                                new TextBlock
                                {
                                    Classes = { "h1" },
                                    [!TextBlock.TextProperty] = new Binding("Title"),
                                },
                                new TextBlock
                                {
                                    Classes = { "muted" },
                                    [!TextBlock.TextProperty] = new Binding("Description"),
                                    Margin = new Thickness(0, 4, 0, 0),
                                },
                            }
                        },
                        new StackPanel
                        {
                            [Grid.ColumnProperty] = 1,
                            Orientation = Orientation.Horizontal,
                            Spacing = 8,
                            VerticalAlignment = VerticalAlignment.Bottom,
                            Children =
                            {
                                new Button
                                {
                                    Classes = { "secondary" },
                                    Content = "Open in browser",
                                    [!Button.CommandProperty] = new Binding("OpenWebCommand"),
                                    [!Visual.IsVisibleProperty] = new Binding("HasWeb"),
                                },
                                new Button
                                {
                                    Classes = { "secondary" },
                                    Content = "Sync now",
                                    [!Button.CommandProperty] = new Binding("SyncNowCommand"),
                                },
                                new Button
                                {
                                    Classes = { "primary" },
                                    [!ContentControl.ContentProperty] = new Binding("NewLabel"),
                                    [!Button.CommandProperty] = new Binding("NewCommand"),
                                    [!Visual.IsVisibleProperty] = new Binding("CanCreate"),
                                },
                            }
                        },
                    }
                },
                new Grid
                {
                    [Grid.RowProperty] = 1,
                    ColumnDefinitions = new ColumnDefinitions("320,Auto,*"),
                    Margin = new Thickness(0, 18, 0, 0),
                    Children =
                    {
                        new TextBox
                        {
                            [!TextBox.TextProperty] = new Binding("Search"),
                            PlaceholderText = "Search…",
                        },
                        new ComboBox
                        {
                            [Grid.ColumnProperty] = 1,
                            Margin = new Thickness(10, 0, 0, 0),
                            MinWidth = 170,
                            [!ItemsControl.ItemsSourceProperty] = new Binding("StatusOptions"),
                            [!SelectingItemsControl.SelectedItemProperty] = new Binding("StatusFilter"),
                            [!Visual.IsVisibleProperty] = new Binding("HasStatusFilter"),
                            VerticalAlignment = VerticalAlignment.Stretch,
                            ItemTemplate = new FuncDataTemplate<Option>((_, _) => CreateOptionItem()),
                        },
                        new TextBlock
                        {
                            [Grid.ColumnProperty] = 2,
                            Classes = { "muted" },
                            [!TextBlock.TextProperty] = new Binding("CountText"),
                            HorizontalAlignment = HorizontalAlignment.Right,
                            VerticalAlignment = VerticalAlignment.Center,
                        },
                    }
                },
                new Border
                {
                    [Grid.RowProperty] = 2,
                    Margin = new Thickness(0, 12, 0, 0),
                    [!Border.BackgroundProperty] = new DynamicResourceExtension("Bo.InfoSoft"),
                    CornerRadius = new CornerRadius(10),
                    Padding = new Thickness(12, 8),
                    [!Visual.IsVisibleProperty] = new Binding("Message") { Converter = StringConverters.IsNotNullOrEmpty },
                    Child = new TextBlock
                    {
                        [!TextBlock.TextProperty] = new Binding("Message"),
                        [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("Bo.Info"),
                        FontSize = 13,
                        TextWrapping = TextWrapping.Wrap,
                    }
                },
                new Grid
                {
                    [Grid.RowProperty] = 3,
                    ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                    Margin = new Thickness(0, 14, 0, 0),
                    Children =
                    {
                        new Border
                        {
                            Classes = { "card" },
                            Padding = new Thickness(8),
                            Child = new Grid
                            {
                                RowDefinitions = new RowDefinitions("Auto,*"),
                                Children =
                                {
                                    new Grid
                                    {
                                        ColumnDefinitions = new ColumnDefinitions("14,*"),
                                        Margin = new Thickness(12, 6, 12, 8),
                                        Children =
                                        {
                                            new ItemsControl
                                            {
                                                [Grid.ColumnProperty] = 1,
                                                [!ItemsControl.ItemsSourceProperty] = new Binding("Headers"),
                                                ItemsPanel = new FuncTemplate<Panel>(() => CreateHeaderCellsPanel()),
                                                ItemTemplate = new FuncDataTemplate<CellVm>((_, _) => CreateHeaderCell()),
                                            },
                                        }
                                    },
                                    new Border
                                    {
                                        [Grid.RowProperty] = 1,
                                        Height = 1,
                                        [!Border.BackgroundProperty] = new DynamicResourceExtension("Bo.Border"),
                                        VerticalAlignment = VerticalAlignment.Top,
                                    },
                                    new ListBox
                                    {
                                        [Grid.RowProperty] = 1,
                                        Classes = { "table" },
                                        Margin = new Thickness(0, 4, 0, 0),
                                        [!ItemsControl.ItemsSourceProperty] = new Binding("Rows"),
                                        [!SelectingItemsControl.SelectedItemProperty] = new Binding("SelectedRow"),
                                        [ScrollViewer.HorizontalScrollBarVisibilityProperty] = ScrollBarVisibility.Disabled,
                                        ItemTemplate = new FuncDataTemplate<RowVm>((_, _) => CreateRowItem()),
                                    },
                                    new StackPanel
                                    {
                                        [Grid.RowProperty] = 1,
                                        HorizontalAlignment = HorizontalAlignment.Center,
                                        VerticalAlignment = VerticalAlignment.Center,
                                        Spacing = 6,
                                        [!Visual.IsVisibleProperty] = new Binding("IsEmpty"),
                                        Children =
                                        {
                                            new TextBlock
                                            {
                                                Text = "Nothing here yet",
                                                FontSize = 16,
                                                FontWeight = FontWeight.SemiBold,
                                                HorizontalAlignment = HorizontalAlignment.Center,
                                                [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("Bo.Foreground"),
                                            },
                                            new TextBlock
                                            {
                                                Classes = { "muted" },
                                                Text = "Try a different search or filter, or sync to download the latest data.",
                                                HorizontalAlignment = HorizontalAlignment.Center,
                                            },
                                        }
                                    },
                                }
                            }
                        },
                        new Border
                        {
                            [Grid.ColumnProperty] = 1,
                            Classes = { "card" },
                            Width = 400,
                            Margin = new Thickness(16, 0, 0, 0),
                            Padding = new Thickness(0),
                            [!Visual.IsVisibleProperty] = new Binding("IsPanelOpen"),
                            Child = new Grid
                            {
                                RowDefinitions = new RowDefinitions("Auto,*,Auto"),
                                Children =
                                {
                                    new Grid
                                    {
                                        ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                                        Margin = new Thickness(20, 18, 12, 10),
                                        Children =
                                        {
                                            new StackPanel
                                            {
                                                Spacing = 4,
                                                Children =
                                                {
                                                    new TextBlock
                                                    {
                                                        Classes = { "h3" },
                                                        [!TextBlock.TextProperty] = new Binding("DetailTitle"),
                                                        [!Visual.IsVisibleProperty] = new Binding("ShowDetail"),
                                                        TextWrapping = TextWrapping.Wrap,
                                                    },
                                                    new TextBlock
                                                    {
                                                        Classes = { "h3" },
                                                        [!TextBlock.TextProperty] = new Binding("Editor.Title"),
                                                        [!Visual.IsVisibleProperty] = new Binding("IsEditing"),
                                                    },
                                                    new Border
                                                    {
                                                        Classes = { "pill" },
                                                        [!Border.BackgroundProperty] = new DynamicResourceExtension("Bo.WarningSoft"),
                                                        HorizontalAlignment = HorizontalAlignment.Left,
                                                        [!Visual.IsVisibleProperty] = new Binding("DetailIsLocal"),
                                                        Child = new TextBlock
                                                        {
                                                            Text = "Waiting to sync",
                                                            [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("Bo.Warning"),
                                                        }
                                                    },
                                                }
                                            },
                                            new Button
                                            {
                                                [Grid.ColumnProperty] = 1,
                                                Classes = { "ghost" },
                                                Content = "✕",
                                                VerticalAlignment = VerticalAlignment.Top,
                                                [!Button.CommandProperty] = new Binding("ClosePanelCommand"),
                                                [ToolTip.TipProperty] = "Close",
                                            },
                                        }
                                    },
                                    new ScrollViewer
                                    {
                                        [Grid.RowProperty] = 1,
                                        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                                        Padding = new Thickness(20, 0, 20, 8),
                                        Content = new Panel
                                        {
                                            Children =
                                            {
                                                new StackPanel
                                                {
                                                    Spacing = 10,
                                                    [!Visual.IsVisibleProperty] = new Binding("ShowDetail"),
                                                    Children =
                                                    {
                                                        new ItemsControl
                                                        {
                                                            [!ItemsControl.ItemsSourceProperty] = new Binding("Details"),
                                                            ItemTemplate = new FuncDataTemplate<DetailPair>((_, _) => CreateDetailPairItem()),
                                                        },
                                                        new Border
                                                        {
                                                            [!Border.BackgroundProperty] = new DynamicResourceExtension("Bo.Muted"),
                                                            CornerRadius = new CornerRadius(8),
                                                            Padding = new Thickness(10, 8),
                                                            [!Visual.IsVisibleProperty] = new Binding("ReadOnlyNote") { Converter = StringConverters.IsNotNullOrEmpty },
                                                            Child = new TextBlock
                                                            {
                                                                Classes = { "muted" },
                                                                [!TextBlock.TextProperty] = new Binding("ReadOnlyNote"),
                                                                TextWrapping = TextWrapping.Wrap,
                                                            }
                                                        },
                                                    }
                                                },
                                                new StackPanel
                                                {
                                                    [!Visual.IsVisibleProperty] = new Binding("IsEditing"),
                                                    Children =
                                                    {
                                                        new ItemsControl
                                                        {
                                                            [!ItemsControl.ItemsSourceProperty] = new Binding("Editor.Fields"),
                                                            ItemTemplate = new FuncDataTemplate<FieldVm>((_, _) => CreateFieldItem()),
                                                        },
                                                        new TextBlock
                                                        {
                                                            Classes = { "error" },
                                                            [!TextBlock.TextProperty] = new Binding("Editor.Error"),
                                                            TextWrapping = TextWrapping.Wrap,
                                                            [!Visual.IsVisibleProperty] = new Binding("Editor.Error") { Converter = StringConverters.IsNotNullOrEmpty },
                                                        },
                                                    }
                                                },
                                            }
                                        }
                                    },
                                    new Border
                                    {
                                        [Grid.RowProperty] = 2,
                                        [!Border.BorderBrushProperty] = new DynamicResourceExtension("Bo.Border"),
                                        BorderThickness = new Thickness(0, 1, 0, 0),
                                        Padding = new Thickness(20, 14),
                                        Child = new Panel
                                        {
                                            Children =
                                            {
                                                new StackPanel
                                                {
                                                    Spacing = 10,
                                                    [!Visual.IsVisibleProperty] = new Binding("ShowDetail"),
                                                    Children =
                                                    {
                                                        new ItemsControl
                                                        {
                                                            [!ItemsControl.ItemsSourceProperty] = new Binding("Actions"),
                                                            [!Visual.IsVisibleProperty] = new Binding("HasActions"),
                                                            ItemsPanel = new FuncTemplate<Panel>(() => CreateActionsPanel()),
                                                            ItemTemplate = new FuncDataTemplate<ActionVm>((_, _) => CreateActionItem()),
                                                        },
                                                        new Grid
                                                        {
                                                            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                                                            Children =
                                                            {
                                                                new StackPanel
                                                                {
                                                                    Orientation = Orientation.Horizontal,
                                                                    Spacing = 8,
                                                                    Children =
                                                                    {
                                                                        new Button
                                                                        {
                                                                            Classes = { "secondary" },
                                                                            Content = "Edit",
                                                                            [!Button.CommandProperty] = new Binding("EditCommand"),
                                                                            [!Visual.IsVisibleProperty] = new Binding("CanEdit"),
                                                                        },
                                                                    }
                                                                },
                                                                new StackPanel
                                                                {
                                                                    [Grid.ColumnProperty] = 1,
                                                                    Orientation = Orientation.Horizontal,
                                                                    Spacing = 8,
                                                                    [!Visual.IsVisibleProperty] = new Binding("CanDelete"),
                                                                    Children =
                                                                    {
                                                                        new Button
                                                                        {
                                                                            Classes = { "ghost" },
                                                                            Content = "Delete",
                                                                            [!TemplatedControl.ForegroundProperty] = new DynamicResourceExtension("Bo.Danger"),
                                                                            [!Button.CommandProperty] = new Binding("AskDeleteCommand"),
                                                                            [!Visual.IsVisibleProperty] = new Binding("!ConfirmingDelete"),
                                                                        },
                                                                        new TextBlock
                                                                        {
                                                                            Classes = { "muted" },
                                                                            Text = "Delete?",
                                                                            VerticalAlignment = VerticalAlignment.Center,
                                                                            [!Visual.IsVisibleProperty] = new Binding("ConfirmingDelete"),
                                                                        },
                                                                        new Button
                                                                        {
                                                                            Classes = { "ghost" },
                                                                            Content = "No",
                                                                            [!Button.CommandProperty] = new Binding("CancelCommand"),
                                                                            [!Visual.IsVisibleProperty] = new Binding("ConfirmingDelete"),
                                                                        },
                                                                        new Button
                                                                        {
                                                                            Classes = { "primary" },
                                                                            [!TemplatedControl.BackgroundProperty] = new DynamicResourceExtension("Bo.Danger"),
                                                                            Content = "Yes, delete",
                                                                            [!Button.CommandProperty] = new Binding("DeleteCommand"),
                                                                            [!Visual.IsVisibleProperty] = new Binding("ConfirmingDelete"),
                                                                        },
                                                                    }
                                                                },
                                                            }
                                                        },
                                                    }
                                                },
                                                new StackPanel
                                                {
                                                    Orientation = Orientation.Horizontal,
                                                    Spacing = 8,
                                                    HorizontalAlignment = HorizontalAlignment.Right,
                                                    [!Visual.IsVisibleProperty] = new Binding("IsEditing"),
                                                    Children =
                                                    {
                                                        new Button
                                                        {
                                                            Classes = { "secondary" },
                                                            Content = "Cancel",
                                                            [!Button.CommandProperty] = new Binding("CancelCommand"),
                                                        },
                                                        new Button
                                                        {
                                                            Classes = { "primary" },
                                                            Content = "Save",
                                                            [!Button.CommandProperty] = new Binding("SaveCommand"),
                                                            IsDefault = true,
                                                        },
                                                    }
                                                },
                                            }
                                        }
                                    },
                                }
                            }
                        },
                    }
                },
            }
        };
    }
}
