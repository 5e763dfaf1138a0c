namespace RenlaRa.Desktop.Services;

/// <summary>
/// Raised after a navigation: the view model type shown (after any redirect), its instance and
/// the parameter it was navigated with (null for back and forward).
/// </summary>
public class NavigationEventArgs : EventArgs
{
    public NavigationEventArgs(Type viewModelType, object viewModel, object? parameter)
    {
        ViewModelType = viewModelType;
        ViewModel = viewModel;
        Parameter = parameter;
    }

    public Type ViewModelType { get; }

    public object ViewModel { get; }

    public object? Parameter { get; }
}
