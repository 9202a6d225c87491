using Avalonia.Controls;
using Avalonia.Controls.Templates;
using PelvoTo.Desktop.ViewModels;

namespace PelvoTo.Desktop;

/// <summary>Shows a view model through the view of the same name (ViewModels.XViewModel -> Views.XView).</summary>
public sealed class ViewLocator : IDataTemplate
{
    public Control? Build(object? data)
    {
        var name = data!.GetType().FullName!.Replace("ViewModel", "View");
        return Type.GetType(name) is { } type
            ? (Control)Activator.CreateInstance(type)!
            : new TextBlock { Text = "No view for " + name };
    }

    public bool Match(object? data) => data is ViewModelBase;
}
