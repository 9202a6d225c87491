/*
 * Sets up the Avalonia desktop app: it starts the updater, opens the main window with its view
 * model, and calls the updater's exit step when the app closes.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using PelvoTo.Desktop.Services;
using PelvoTo.Desktop.ViewModels;
using PelvoTo.Desktop.Views;

namespace PelvoTo.Desktop;

public partial class App : Application
{
    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        // Only the classic desktop lifetime gets the updater and a window; any other lifetime goes
        // straight to the base call.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            Updater.Instance.Start();
            desktop.MainWindow = new MainWindow { DataContext = new MainViewModel() };
            desktop.Exit += (_, _) => Updater.Instance.ApplyOnExit();
        }
        base.OnFrameworkInitializationCompleted();
    }
}
