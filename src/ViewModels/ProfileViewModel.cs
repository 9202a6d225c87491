/*
 * Shows the signed-in account's read-only facts and lets the user edit their profile and change
 * their password. On construction it fills the form from the cached AppServices.Me, then refreshes
 * from /auth/me in the background and overwrites the cache. A profile save PATCHes the server,
 * refreshes, and then calls the shell callback. The password change is validated locally before it
 * is posted to the server.
 */
using PelvoTo.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace PelvoTo.Desktop.ViewModels;

/// <summary>
/// The account head: your own profile and password, plus the About block. These call back into
/// the shell (<paramref name="onProfileChanged"/>) so the header and sidebar pick up a new name.
/// </summary>
public partial class ProfileViewModel : ViewModelBase
{
    /// <summary>
    /// Invoked after a successful profile save, once AppServices.Me already holds the refreshed
    /// user.
    /// </summary>
    private readonly Action _onProfileChanged;

    // Read-only account facts from the sign-in response.
    public string Email => AppServices.Me?.User.Email ?? "";
    /// <summary>
    /// The dash fallbacks cover a missing sign-in response, role or tenant.
    /// </summary>
    public string RoleName => AppServices.Me?.User.Role?.Name ?? "—";
    public string Company => AppServices.Me?.Tenant?.Name ?? "—";
    public Updater Updater => Updater.Instance;

    // ---- editable profile ----------------------------------------------------------------
    [ObservableProperty] public partial string FirstName { get; set; } = "";
    [ObservableProperty] public partial string LastName { get; set; } = "";
    [ObservableProperty] public partial string Phone { get; set; }
    [ObservableProperty] public partial string JobTitle { get; set; }
    [ObservableProperty] public partial string ProfileMessage { get; set; }
    [ObservableProperty] public partial string ProfileError { get; set; }
    [ObservableProperty] public partial bool IsSavingProfile { get; set; }
    public string Initials { get; private set; } = "";
    public string FullName { get; private set; } = "";

    // ---- change password -----------------------------------------------------------------
    [ObservableProperty] public partial string CurrentPassword { get; set; }
    [ObservableProperty] public partial string NewPassword { get; set; }
    [ObservableProperty] public partial string ConfirmPassword { get; set; }
    [ObservableProperty] public partial string PasswordMessage { get; set; }
    [ObservableProperty] public partial string PasswordError { get; set; }
    [ObservableProperty] public partial bool IsSavingPassword { get; set; }

    public ProfileViewModel(Action onProfileChanged)
    {
        _onProfileChanged = onProfileChanged;
        // Shows the cached profile immediately. The refresh below runs without being awaited and
        // replaces the cached values if it succeeds.
        LoadFrom(AppServices.Me?.User);
        _ = RefreshAsync();
    }

    private void LoadFrom(Models.MeUser? u)
    {
        if (u is null) return;
        FirstName = u.FirstName; LastName = u.LastName; Phone = u.Phone; JobTitle = u.JobTitle;
        FullName = u.FullName;
        // Empty entries are dropped, so each part has at least one character and the [..1] slice
        // cannot fail.
        var parts = FullName.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // "ana maria lopez" gives "AL", "ana" gives "A", and a blank name gives "?".
        Initials = parts.Length == 0 ? "?" : (parts[0][..1] + (parts.Length > 1 ? parts[^1][..1] : "")).ToUpperInvariant();
        // FullName and Initials are plain properties, so their change notifications are raised
        // here by hand.
        OnPropertyChanged(nameof(FullName));
        OnPropertyChanged(nameof(Initials));
    }

    private async Task RefreshAsync()
    {
        try
        {
            // On success the result replaces the global profile, persists the cache, and then
            // repaints the form. On failure the exception is swallowed and the old values stay on
            // screen.
            var me = await AppServices.Api.GetAsync<Models.Me>("/auth/me");
            AppServices.Me = me;
            MainViewModel.SaveMeCache();
            LoadFrom(me.User);
        }
        catch { /* keep the cached profile on screen */ }
    }

    /// <summary>
    /// A HttpRequestException is treated as having no connection. API errors show their own
    /// message.
    /// </summary>
    private static string Friendly(Exception e) => e switch
    {
        HttpRequestException => "You're offline. Profile changes need a connection to the server.",
        ApiException ex => ex.Message,
        _ => e.Message
    };

    [RelayCommand]
    private async Task SaveProfileAsync()
    {
        // Clears the previous outcome so that only this attempt's result is shown.
        ProfileMessage = ProfileError = null;
        if (string.IsNullOrWhiteSpace(FirstName) || string.IsNullOrWhiteSpace(LastName))
        { ProfileError = "First and last name are required."; return; }
        IsSavingProfile = true;
        try
        {
            // Names are trimmed. A blank phone or job title is sent as null.
            await AppServices.Api.PatchAsync<object>("/auth/me", new
            {
                firstName = FirstName.Trim(),
                lastName = LastName.Trim(),
                phone = string.IsNullOrWhiteSpace(Phone) ? null : Phone.Trim(),
                jobTitle = string.IsNullOrWhiteSpace(JobTitle) ? null : JobTitle.Trim()
            });
            // Runs before the callback so the shell reads the new name. RefreshAsync swallows its
            // own errors, so the success message still follows a failed refresh.
            await RefreshAsync();
            _onProfileChanged();
            ProfileMessage = "Profile saved.";
        }
        catch (Exception e) { ProfileError = Friendly(e); }
        finally { IsSavingProfile = false; }
    }

    [RelayCommand]
    private async Task ChangePasswordAsync()
    {
        PasswordMessage = PasswordError = null;
        // The checks run in order and stop at the first failure. For example, a seven-character
        // new password is rejected before the confirmation is compared.
        if (string.IsNullOrEmpty(CurrentPassword)) { PasswordError = "Enter your current password."; return; }
        if ((NewPassword ?? "").Length < 8) { PasswordError = "The new password must be at least 8 characters."; return; }
        if (NewPassword != ConfirmPassword) { PasswordError = "The new passwords don't match."; return; }
        IsSavingPassword = true;
        try
        {
            await AppServices.Api.PostAsync<object>("/auth/change-password",
                new { currentPassword = CurrentPassword, newPassword = NewPassword });
            // Empties all three password boxes, but only after the server accepts the change.
            CurrentPassword = NewPassword = ConfirmPassword = null;
            PasswordMessage = "Password changed.";
        }
        catch (Exception e) { PasswordError = Friendly(e); }
        finally { IsSavingPassword = false; }
    }
}
