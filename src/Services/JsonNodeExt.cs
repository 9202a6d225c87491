/*
 * Reads a JsonNode as long, double, string or bool, trying several stored representations in turn
 * and returning 0, null or false instead of throwing when none fits.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
namespace PelvoTo.Desktop.Services;
/// <summary>Safe scalar access for JsonNode payloads with mixed numeric/string newtypes.</summary>
public static class JsonX {
  /// <summary>
  /// Doubles are truncated, 2.9 giving 2; string "42" gives 42, but "4.2" gives 0.
  /// </summary>
  public static long Long(this JsonNode n) =>
    n is JsonValue v
      ? v.TryGetValue(out long l) ? l
        : v.TryGetValue(out int i) ? i
          : v.TryGetValue(out double d) ? (long)d
            : v.TryGetValue(out string? s) && long.TryParse(s, out var l2) ? l2
              : v.TryGetValue(out JsonElement e)
                && e.ValueKind == JsonValueKind.Number && e.TryGetInt64(out var l3) ? l3 : 0
      : 0;
  public static double Num(this JsonNode n) =>
    n is JsonValue v
      ? v.TryGetValue(out double d) ? d
        : v.TryGetValue(out long l) ? l
          : v.TryGetValue(out int i) ? i
            : v.TryGetValue(out decimal m) ? (double)m
              : v.TryGetValue(out string? s) && double.TryParse(
                  s, NumberStyles.Any, CultureInfo.InvariantCulture, out var d2) ? d2 : 0
      : 0;
  /// <summary>
  /// Non-string values come back as JSON text with quotes trimmed, 5 giving "5"; objects and arrays
  /// give null.
  /// </summary>
  public static string? Str(this JsonNode n) =>
    n is JsonValue v ? v.TryGetValue(out string? s) ? s : v.ToJsonString().Trim('"') : null;
  /// <summary>
  /// Only a real JSON true gives true; the string "true" gives false.
  /// </summary>
  public static bool Bool(this JsonNode n) =>
    n is JsonValue v && v.TryGetValue(out bool b) && b;
}
