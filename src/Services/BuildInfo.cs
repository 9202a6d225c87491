using System.Reflection;
namespace PelvoTo.Desktop.Services;
/// <summary>
/// Per-brand values compiled into the installer (assembly metadata, see PelvoTo.Desktop.csproj).
/// Changing the organization's server or update source just means shipping a new installer — nobody
/// has to change a setting.
/// </summary>
public static class BuildInfo {
  /// <summary>
  /// Yields an empty string, never null, when the key is absent or has no value.
  /// </summary>
  static string Meta(string key) => typeof(BuildInfo).Assembly
    .GetCustomAttributes<AssemblyMetadataAttribute>()
    .FirstOrDefault(a => a.Key == key)?.Value ?? "";
  /// <summary>
  /// Empty or missing metadata falls back to a local server, so a build without the key still
  /// starts.
  /// </summary>
  public static string ApiUrl { get; } =
    Meta("BoApiUrl") is { Length: > 0 } a ? a : "http://localhost:4000/api";
  /// <summary>
  /// Same fallback rule as ApiUrl.
  /// </summary>
  public static string WebUrl { get; } =
    Meta("BoWebUrl") is { Length: > 0 } w ? w : "http://localhost:3000";
  /// <summary>Velopack update source.</summary>
  public static string UpdateUrl { get; } = Meta("BoUpdateUrl");
  /// <summary>The running install's version.</summary>
  public static string Version { get; } =
    typeof(BuildInfo).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
      ?.InformationalVersion.Split('+')[0]
    ?? typeof(BuildInfo).Assembly.GetName().Version?.ToString(3) ?? "0.0.0";
}
