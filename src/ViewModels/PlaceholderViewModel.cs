using PelvoTo.Desktop.Services;
using CommunityToolkit.Mvvm.Input;

namespace PelvoTo.Desktop.ViewModels;

/// A section that hasn't gone fully native yet: shows what it will be and, where
/// the section exists on the web, lets the user do the work there meanwhile.
public sealed partial class PlaceholderViewModel : ViewModelBase
{
    private readonly string _webPath;

    public PlaceholderViewModel(string title, string message, string webPath = null)
    {
        _webPath = webPath;
        Title = title;
        Message = message;
    }

    public string Title { get; }
    public string Message { get; }
    public bool HasWeb => _webPath != null;

    [RelayCommand]
    private void OpenWeb()
    {
        // WebUrl loses any trailing slash, so _webPath must begin with '/'. Without a web path the
        // command does nothing.
        if (_webPath != null)
            Launcher.Open(AppServices.Settings.WebUrl.TrimEnd('/') + _webPath);
    }
}
