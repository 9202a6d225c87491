using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PelvoTo.Desktop.Services;

/// <summary>
/// The session token, stored where it gets the platform's at-rest protection:
/// <b>Windows</b> — DPAPI (ProtectedData), which ties it to this user on this machine;
/// <b>other platforms</b> — the settings folder's file locked to 0600, the user-only equivalent.
/// </summary>
public static class SecureStore
{
    private static string FilePath => Path.Combine(AppSettings.Folder, "session.bin");

    /// <summary>Persist the bearer, or clear it (<c>token == null</c>) on sign-out.</summary>
    public static void Save(string? token)
    {
        try
        {
            // Null and empty both mean sign-out. The file is deleted rather than left empty, so
            // Load then returns null.
            if (string.IsNullOrEmpty(token))
            {
                if (File.Exists(FilePath)) File.Delete(FilePath);
                return;
            }

            byte[] bytes = Encoding.UTF8.GetBytes(token);
            if (OperatingSystem.IsWindows())
                bytes = ProtectedData.Protect(bytes, null, DataProtectionScope.CurrentUser);

            File.WriteAllBytes(FilePath, bytes);

            // Owner-only on POSIX (Windows relies on the DPAPI scope + the user profile ACL).
            if (!OperatingSystem.IsWindows())
                File.SetUnixFileMode(FilePath, UnixFileMode.UserRead | UnixFileMode.UserWrite);
        }
        catch { /* unreadable/locked out — the user just signs in again */ }
    }

    /// <summary>
    /// Returns null when nothing is stored or the file can't be read or decrypted.
    /// </summary>
    public static string? Load()
    {
        try
        {
            if (!File.Exists(FilePath)) return null;
            byte[] bytes = File.ReadAllBytes(FilePath);
            // This must mirror Save: Windows files hold DPAPI ciphertext, and files on other
            // platforms hold plain UTF-8 bytes.
            if (OperatingSystem.IsWindows())
                bytes = ProtectedData.Unprotect(bytes, null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(bytes);
        }
        catch { return null; }
    }
}
