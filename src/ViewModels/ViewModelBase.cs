/*
 * Common base for view models, supplying ObservableObject change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace PelvoTo.Desktop.ViewModels;

public abstract class ViewModelBase : ObservableObject
{
}
