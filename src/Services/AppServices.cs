using PelvoTo.Desktop.Models;
namespace PelvoTo.Desktop.Services;
public static class AppServices {
  public static AppSettings Settings { get; } = AppSettings.Load();
  /// <summary>
  /// Static initializers run in textual order, so Settings must stay declared above Api or ApiUrl
  /// is read from null.
  /// </summary>
  public static ApiClient Api { get; } = new(Settings.ApiUrl);
  public static Me? Me { get; set; }
  /// <summary>True when the signed-in user has any of <paramref name="perms"/> (or there are none to test).</summary>
  public static bool Can(params string[] perms) =>
    Me != null && (perms.Length == 0 || perms.Any(p => Me.Permissions.Contains(p)));
}
