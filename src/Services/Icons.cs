/*
 * Turns named path-markup strings into Avalonia geometries on demand. Get checks the cache first;
 * on a miss it parses the matching entry with StreamGeometry.Parse and stores the result under the
 * requested key. Unknown keys and data that fails to parse both fall back to the "grid" entry, so
 * every call returns a geometry.
 */
using Avalonia.Media;
namespace PelvoTo.Desktop.Services;
/// <summary>
/// Icon path data (24×24 viewBox) keyed by name. Geometry is
/// cached so parsing only happens on first use per icon.
/// </summary>
public static class Icons {
  /// <summary>
  /// Keys are the lowercase names passed to Get, and nothing is parsed until requested. "grid" must
  /// stay present and parseable, because it is the fallback for both a missing key and a parse
  /// error; without it Data["grid"] throws KeyNotFoundException.
  /// </summary>
  static readonly Dictionary<string, string> Data = new() {
    ["grid"] = "M3 3h7v7H3z M14 3h7v7h-7z M14 14h7v7h-7z M3 14h7v7H3z",
    ["dashboard"] = "M3 3h7v9H3z M14 3h7v5h-7z M14 12h7v9h-7z M3 16h7v5H3z",
    ["folder"] = "M3 7a2 2 0 0 1 2-2h4l2 2h8a2 2 0 0 1 2 2v9a2 2 0 0 1-2 2H5a2 2 0 0 1-2-2z",
    ["tasks"] = "M4 6l1.5 1.5L8 5 M11 6h9 M4 12l1.5 1.5L8 11 M11 12h9 M11 18h9 M4 18h4",
    ["calendar"] = "M4 6a2 2 0 0 1 2-2h12a2 2 0 0 1 2 2v13a2 2 0 0 1-2 2H6a2 2 0 0 1-2-2z M16 2v4 M8 2v4 M4 10h16",
    ["users"] = "M16 21v-2a4 4 0 0 0-4-4H6a4 4 0 0 0-4 4v2 M9 11a4 4 0 1 0 0-8a4 4 0 0 0 0 8z M22 21v-2a4 4 0 0 0-3-3.87 M16 3.13a4 4 0 0 1 0 7.75",
    ["hardhat"] = "M2 18h20 M4 18v-3a8 8 0 0 1 16 0v3 M10 7V5h4v2",
    ["attendance"] = "M9 2h6v4H9z M16 4h2a2 2 0 0 1 2 2v14a2 2 0 0 1-2 2H6a2 2 0 0 1-2-2V6a2 2 0 0 1 2-2h2 M9 14l2 2l4-4",
    ["userplus"] = "M16 21v-2a4 4 0 0 0-4-4H6a4 4 0 0 0-4 4v2 M9 11a4 4 0 1 0 0-8a4 4 0 0 0 0 8z M19 8v6 M22 11h-6",
    ["banknote"] = "M2 6h20v12H2z M12 15a3 3 0 1 0 0-6a3 3 0 0 0 0 6z M6 12h0.01 M18 12h0.01",
    ["landmark"] = "M3 22h18 M6 18v-7 M10 18v-7 M14 18v-7 M18 18v-7 M12 2l8 5H4z",
    ["wallet"] = "M19 7V5a2 2 0 0 0-2-2H5a2 2 0 0 0-2 2v14a2 2 0 0 0 2 2h14a2 2 0 0 0 2-2v-3 M21 12h-4a2 2 0 0 0 0 4h4z M3 7h16",
    ["receipt"] = "M4 2v20l3-2l3 2l3-2l3 2l3-2V2l-3 2l-3-2l-3 2l-3-2l-3 2z M8 8h8 M8 12h8 M8 16h5",
    ["package"] = "M21 8l-9-5l-9 5v8l9 5l9-5z M3 8l9 5l9-5 M12 13v8",
    ["truck"] = "M3 6h11v10H3z M14 10h4l3 3v3h-7z M7 19a2 2 0 1 0 0-4a2 2 0 0 0 0 4z M17 19a2 2 0 1 0 0-4a2 2 0 0 0 0 4z",
    ["clipboard"] = "M9 2h6v4H9z M16 4h2a2 2 0 0 1 2 2v14a2 2 0 0 1-2 2H6a2 2 0 0 1-2-2V6a2 2 0 0 1 2-2h2 M9 12h6 M9 16h6",
    ["cart"] = "M3 3h2l2.5 12h11L21 7H6 M9 21a1 1 0 1 0 0-2a1 1 0 0 0 0 2z M18 21a1 1 0 1 0 0-2a1 1 0 0 0 0 2z",
    ["boxes"] = "M3 13h8v8H3z M13 13h8v8h-8z M8 3h8v8H8z",
    ["wrench"] = "M14 6a4 4 0 1 0 4 4 M3 21l8-8",
    ["pie"] = "M21 12A9 9 0 1 1 12 3v9z M14 2.5A9 9 0 0 1 21.5 10H14z",
    ["folderopen"] = "M3 18V7a2 2 0 0 1 2-2h4l2 2h8a2 2 0 0 1 2 2v2 M3 18l3-7h16l-3 7z",
    ["chart"] = "M3 3v18h18 M8 17v-5 M13 17V8 M18 17v-9",
    ["sliders"] = "M4 21v-7 M4 10V3 M12 21v-9 M12 8V3 M20 21v-5 M20 12V3 M2 14h4 M10 8h4 M18 16h4",
    ["settings"] = "M12 15a3 3 0 1 0 0-6a3 3 0 0 0 0 6z M12 2v3 M12 19v3 M2 12h3 M19 12h3 M4.9 4.9l2.1 2.1 M17 17l2.1 2.1 M4.9 19.1L7 17 M17 7l2.1-2.1",
    ["logout"] = "M9 21H5a2 2 0 0 1-2-2V5a2 2 0 0 1 2-2h4 M16 17l5-5l-5-5 M21 12H9",
    ["chevron"] = "M6 9l6 6l6-6",
    ["moon"] = "M21 12.8A9 9 0 1 1 11.2 3a7 7 0 0 0 9.8 9.8z",
    ["sun"] = "M12 16a4 4 0 1 0 0-8a4 4 0 0 0 0 8z M12 2v2 M12 20v2 M4.9 4.9l1.4 1.4 M17.7 17.7l1.4 1.4 M2 12h2 M20 12h2 M4.9 19.1l1.4-1.4 M17.7 6.3l1.4-1.4",
    ["bell"] = "M6 8a6 6 0 0 1 12 0c0 7 3 9 3 9H3s3-2 3-9 M10.3 21a1.94 1.94 0 0 0 3.4 0",
    ["user"] = "M20 21v-2a4 4 0 0 0-4-4H8a4 4 0 0 0-4 4v2 M12 11a4 4 0 1 0 0-8a4 4 0 0 0 0 8z",
    ["chevronsupdown"] = "M7 15l5 5l5-5 M7 9l5-5l5 5",
    ["refresh"] = "M21 12a9 9 0 1 1-3-6.7L21 8 M21 3v5h-5",
    ["arrow"] = "M7 17L17 7 M7 7h10v10",
    ["cloudoff"] = "M2 2l20 20 M5.8 7.6A6 6 0 0 0 7 19h10.5 M21 16.5A4.5 4.5 0 0 0 17.5 10h-1A7 7 0 0 0 9.2 5",
  };
  /// <summary>
  /// Filled lazily by Get; every later call for a key returns the same Geometry instance.
  /// </summary>
  static readonly Dictionary<string, Geometry> Cache = [];
  public static Geometry Get(string key) {
    if (Cache.TryGetValue(key, out var g)) return g;
    try {
      // An unknown key such as "nope" parses the grid data, and that geometry is then cached under
      // "nope", so the fallback is parsed only once for that name.
      g = StreamGeometry.Parse(Data.TryGetValue(key, out var d) ? d : Data["grid"]);
    } catch { g = StreamGeometry.Parse(Data["grid"]); }
    // The assignment stores g and returns it in one expression.
    return Cache[key] = g;
  }
}
