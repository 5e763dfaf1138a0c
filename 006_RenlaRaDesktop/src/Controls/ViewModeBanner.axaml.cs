/*
 * Defines a banner control that shows a title and description for the personal or business view
 * mode, and holds a command that a caller supplies. The mode is a styled property; the flag and
 * text properties derive from it on each read, and a mode change requests a redraw.
 */
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Markup.Xaml;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.Controls;

public partial class ViewModeBanner : UserControl
{
    /// <summary>
    /// Defaults to ViewMode.All, for which BannerTitle and Description both yield an empty string.
    /// </summary>
    public static readonly StyledProperty<ViewMode> CurrentModeProperty =
        AvaloniaProperty.Register<ViewModeBanner, ViewMode>(nameof(CurrentMode), ViewMode.All);

    public ViewMode CurrentMode
    {
        get => GetValue(CurrentModeProperty);
        set => SetValue(CurrentModeProperty, value);
    }

    /// <summary>
    /// No default value is registered, so the command is null until a caller sets it.
    /// </summary>
    public static readonly StyledProperty<ICommand?> SwitchToAllCommandProperty =
        AvaloniaProperty.Register<ViewModeBanner, ICommand?>(nameof(SwitchToAllCommand));

    public ICommand? SwitchToAllCommand
    {
        get => GetValue(SwitchToAllCommandProperty);
        set => SetValue(SwitchToAllCommandProperty, value);
    }

    public bool IsPersonalMode => CurrentMode == ViewMode.Personal;
    public bool IsBusinessMode => CurrentMode == ViewMode.Business;

    /// <summary>
    /// Any mode other than Personal or Business, such as All, falls to the discard arm and gives an
    /// empty title.
    /// </summary>
    public string BannerTitle => CurrentMode switch
    {
        ViewMode.Personal => "Personal View",
        ViewMode.Business => "Business View",
        _ => string.Empty
    };

    public string Description => CurrentMode switch
    {
        ViewMode.Personal => "Showing only personal transactions and accounts",
        ViewMode.Business => "Showing only business transactions and accounts",
        _ => string.Empty
    };

    public ViewModeBanner()
    {
        InitializeComponent();
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        // Only a change of CurrentMode triggers the redraw.
        if (change.Property == CurrentModeProperty)
        {
            InvalidateVisual();
        }
    }
}
