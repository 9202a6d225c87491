/*
 * Splits a row's width among its children in proportion to each child's CellVm Weight, defaulting
 * to 1, with Gap between neighbours. Measure and arrange both call Widths, so the same split first
 * sizes each child and then places it left to right at full panel height.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using PelvoTo.Desktop.ViewModels;

namespace PelvoTo.Desktop.Views;

/// <summary>Lays its children in a row, each sized by the Weight of the CellVm in its DataContext.</summary>
public sealed class WeightPanel : Panel
{
    public static readonly StyledProperty<double> GapProperty =
        AvaloniaProperty.Register<WeightPanel, double>(nameof(Gap), 12);

    public double Gap { get => GetValue(GapProperty); set => SetValue(GapProperty, value); }

    private static double WeightOf(Control c) => (c.DataContext as CellVm)?.Weight ?? 1;

    private double[] Widths(double available)
    {
        var kids = Children.ToArray();
        if (kids.Length == 0) return Array.Empty<double>();
        var total = kids.Sum(WeightOf);
        // Unbounded width gives 140 per weight unit; otherwise gaps are removed first, so 500 wide
        // with two children of weights 1 and 2 and gap 12 splits 488 into 162.7 and 325.3.
        var usable = double.IsInfinity(available) ? total * 140 : Math.Max(0, available - Gap * (kids.Length - 1));
        return kids.Select(k => usable * WeightOf(k) / total).ToArray();
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        var widths = Widths(availableSize.Width);
        var height = 0.0;
        for (var i = 0; i < Children.Count; i++)
        {
            Children[i].Measure(new Size(widths[i], availableSize.Height));
            height = Math.Max(height, Children[i].DesiredSize.Height);
        }
        // Under infinite width the panel reports its summed widths plus gaps; otherwise it takes
        // the offered width.
        var width = double.IsInfinity(availableSize.Width)
            ? widths.Sum() + Gap * Math.Max(0, Children.Count - 1)
            : availableSize.Width;
        return new Size(width, height);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        var widths = Widths(finalSize.Width);
        var x = 0.0;
        for (var i = 0; i < Children.Count; i++)
        {
            Children[i].Arrange(new Rect(x, 0, widths[i], finalSize.Height));
            x += widths[i] + Gap;
        }
        return finalSize;
    }
}
