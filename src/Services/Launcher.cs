using System.Diagnostics;
namespace PelvoTo.Desktop.Services;
/// <summary>Opens a URL in the system browser — no-op if it can't (never crash a view over it).</summary>
public static class Launcher {
  /// <summary>
  /// Errors are swallowed, so callers never learn whether the browser opened.
  /// </summary>
  public static void Open(string url) {
    // Shell execute lets the OS pick the default handler.
    try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
    catch { /* ignore */ }
  }
}
