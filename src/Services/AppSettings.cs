using System.Text.Json;
using System.Text.Json.Serialization;
namespace PelvoTo.Desktop.Services;
public sealed class AppSettings {
  // Values baked into the installer at build time (BuildInfo). The settings
  // file may persist an override — but only an override: when one of these values
  // changes between releases, the live connection must follow the installer.
  [JsonPropertyName("ApiUrl")] public string? ApiUrlOverride { get; set; }
  [JsonPropertyName("WebUrl")] public string? WebUrlOverride { get; set; }
  [JsonIgnore] public string ApiUrl {
    // Assigning the installer's own value stores null, so the file keeps no copy and a later
    // installer's value takes effect.
    get => ApiUrlOverride ?? BuildInfo.ApiUrl; set => ApiUrlOverride = value == BuildInfo.ApiUrl ? null : value; }
  [JsonIgnore] public string WebUrl {
    get => WebUrlOverride ?? BuildInfo.WebUrl; set => WebUrlOverride = value == BuildInfo.WebUrl ? null : value; }
  public string Theme { get; set; } = "Light";
  public string? LastEmail { get; set; }

  /// <summary>
  /// Creates the folder on every read, so callers can write into it straight away.
  /// </summary>
  public static string Folder {
    get {
      var d = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "PelvoTo");
      Directory.CreateDirectory(d);
      return d;
    }
  }
  static string FilePath => Path.Combine(Folder, "settings.json");

  public static AppSettings Load() {
    try {
      if (File.Exists(FilePath))
        return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(FilePath)) ?? new();
    } catch { /* corrupt settings → defaults */ }
    return new();
  }
  public void Save() {
    try {
      File.WriteAllText(
        FilePath, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
    } catch { /* best effort */ }
  }
}
