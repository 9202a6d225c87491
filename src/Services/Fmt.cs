/*
 * Formats JSON values for display, mostly returning an em dash when there is no text to show.
 * Money puts the sign before the currency prefix, and Date shows plain dates as dates and full
 * timestamps in local time. Opts turns raw enum strings into dropdown options whose label is the
 * Title form of the value.
 */
using System.Globalization;
using System.Text.Json.Nodes;

namespace PelvoTo.Desktop.Services;

/// <summary>Display formatting.</summary>
public static class Fmt
{
    private static readonly CultureInfo C = CultureInfo.InvariantCulture;

    public static string Money(JsonNode? amount, JsonNode? currency)
    {
        string cur = JsonX.Str(currency) ?? "USD";
        double n = JsonX.Num(amount);
        // USD is shown as "$" and any other code as a prefix followed by a space, so -1234.5 in
        // USD gives "-$1,234.50" and in EUR gives "-EUR 1,234.50".
        string prefix = cur == "USD" ? "$" : cur + " ";
        return (n < 0 ? "-" : "") + prefix + Math.Abs(n).ToString("N2", C);
    }

    public static string Date(JsonNode? d)
    {
        string? s = JsonX.Str(d);
        if (string.IsNullOrEmpty(s)) return "—";
        // date-only values are shown as dates; timestamps are shown in local time
        if (s.Length <= 10)
            return DateTime.TryParseExact(s, "yyyy-MM-dd", C, DateTimeStyles.None, out var day)
                ? day.ToString("d MMM yyyy", C)
                : s;
        if (DateTimeOffset.TryParse(s, C, DateTimeStyles.None, out var dto))
            return dto.ToLocalTime().ToString("d MMM yyyy HH:mm", C);
        return s;
    }

    /// <summary>Title-cases an enum value for display ("pending_finance" → "Pending finance").</summary>
    public static string Title(JsonNode? n)
    {
        string? s = JsonX.Str(n);
        if (string.IsNullOrEmpty(s)) return "—";
        s = s.Replace('_', ' ');
        // Only the first character is upper-cased; the rest keep their case.
        return char.ToUpperInvariant(s[0]) + s[1..];
    }

    public static string Text(JsonNode? n) => JsonX.Str(n) is { Length: > 0 } s ? s : "—";

    public static Option[] Opts(params string[] values) =>
        values.Select(v => new Option(v, Title(JsonValue.Create(v)))).ToArray();
}
