/*
 * Converts a bound bool to a font weight: SemiBold when true, Normal otherwise.
 */
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace PelvoTo.Desktop.ViewModels;

public static class Converters
{
    public static readonly IValueConverter BoldIfTrue =
        new FuncValueConverter<bool, FontWeight>(b => b ? FontWeight.SemiBold : FontWeight.Normal);
}
