/*
 * Tracks whether the shell uses the dark theme, seeds that flag from the running application's
 * actual theme, and offers a command that flips it and applies the matching variant through App.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Styling;

namespace RenlaRa.Desktop.ViewModels;

/// <summary>
/// Main shell ViewModel — holds only shell-level concerns (theme toggling).
/// </summary>
public partial class MainWindowViewModel : ViewModelBase
{
    [ObservableProperty]
    private bool _isDarkTheme;

    public string CurrentThemeName => IsDarkTheme ? "Dark" : "Light";
    public string ThemeToggleText => IsDarkTheme ? "Switch to Light" : "Switch to Dark";

    public MainWindowViewModel()
    {
        if (global::Avalonia.Application.Current is not null)
            IsDarkTheme = global::Avalonia.Application.Current.ActualThemeVariant == ThemeVariant.Dark;
    }

    /// <summary>
    /// The two display strings derive from IsDarkTheme, so their bindings only refresh when change
    /// notifications are raised here.
    /// </summary>
    partial void OnIsDarkThemeChanged(bool value)
    {
        OnPropertyChanged(nameof(CurrentThemeName));
        OnPropertyChanged(nameof(ThemeToggleText));
    }

    [RelayCommand]
    private void ToggleTheme()
    {
        // Flipping first means SetTheme receives the new state: when the theme is Light,
        // ThemeVariant.Dark is passed.
        IsDarkTheme = !IsDarkTheme;

        if (global::Avalonia.Application.Current is App app)
            app.SetTheme(IsDarkTheme ? ThemeVariant.Dark : ThemeVariant.Light);
    }
}
