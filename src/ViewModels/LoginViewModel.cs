/*
 * Drives the sign-in screen. The constructor fills the email and server address from saved
 * settings. The login command checks the input, points the API client at the chosen server, signs
 * in, saves the settings and then asks the root view model to enter the app. Problems are reported
 * through Error, and a bad or unreachable server address also opens the server field.
 */
using PelvoTo.Desktop.Models;
using PelvoTo.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace PelvoTo.Desktop.ViewModels;

public partial class LoginViewModel : ViewModelBase
{
    private readonly MainViewModel _root;

    [ObservableProperty] private string email;
    [ObservableProperty] private string password = "";
    [ObservableProperty] private string serverUrl;
    [ObservableProperty] private bool showServer;
    [ObservableProperty] private string error;
    [ObservableProperty] private bool isBusy;

    public LoginViewModel(MainViewModel root, string message = null)
    {
        _root = root;
        Email = AppServices.Settings.LastEmail ?? "";
        ServerUrl = AppServices.Settings.ApiUrl;
        Error = message;
    }

    [RelayCommand]
    private void ToggleServer() => ShowServer = !ShowServer;

    [RelayCommand]
    private async Task LoginAsync()
    {
        Error = null;
        if (string.IsNullOrWhiteSpace(Email) || string.IsNullOrEmpty(Password))
        {
            Error = "Enter your email and password.";
            return;
        }
        // Only an absolute URL passes, so an address typed without a scheme, such as
        // "example.com", is rejected and the server field is opened for editing.
        if (!Uri.TryCreate(ServerUrl.Trim(), UriKind.Absolute, out _))
        {
            Error = "Server address isn't a valid URL.";
            ShowServer = true;
            return;
        }

        IsBusy = true;
        try
        {
            AppServices.Settings.ApiUrl = ServerUrl.Trim().TrimEnd('/');
            AppServices.Api.SetBaseUrl(AppServices.Settings.ApiUrl);

            // The email is sent lowercased, but it is saved only trimmed, with its typed casing,
            // for the next prefill.
            await AppServices.Api.LoginAsync(Email.Trim().ToLowerInvariant(), Password);
            AppServices.Settings.LastEmail = Email.Trim();
            AppServices.Settings.Save();
            await _root.EnterAppAsync();
        }
        catch (ApiException ex)
        {
            Error = ex.Message;
        }
        catch
        {
            Error = $"Can't reach the server at {AppServices.Settings.ApiUrl}. Check your connection or the server address.";
            ShowServer = true;
        }
        finally
        {
            IsBusy = false;
        }
    }
}
