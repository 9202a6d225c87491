/*
 * Exposes a few icons as static geometries, each fetched once through Icons.Get when this class is
 * first used.
 */
using Avalonia.Media;
namespace PelvoTo.Desktop.Services;

public static class IconGeometry {
	public static Geometry Logout { get; } = Icons.Get("logout");
	public static Geometry Moon { get; } = Icons.Get("moon");
	public static Geometry Sun { get; } = Icons.Get("sun");
	public static Geometry Refresh { get; } = Icons.Get("refresh");
	public static Geometry User { get; } = Icons.Get("user");
	public static Geometry ChevronsUpDown { get; } = Icons.Get("chevronsupdown");
}
