using CommunityToolkit.Mvvm.ComponentModel;

namespace PdfApp.ViewModels;

/// <summary>Base of the view models that ViewLocator turns into views.</summary>
public abstract class ViewModelBase : ObservableObject
{
}
