/*
 * Code-behind for the appearance settings control that passes scale slider pointer events to its
 * view model: a press calls StartDragging, and a release or lost capture calls ApplyPendingScale.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using RenlaRa.Desktop.ViewModels.Settings;

namespace RenlaRa.Desktop.Views.Settings;

public partial class AppearanceSettingsView : UserControl
{
    public AppearanceSettingsView()
    {
        InitializeComponent();
    }

    private void ScaleSlider_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // If the DataContext is unset or of another type, the event is ignored.
        if (DataContext is AppearanceSettingsViewModel vm)
            vm.StartDragging();
    }

    private void ScaleSlider_PointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        if (DataContext is AppearanceSettingsViewModel vm)
            vm.ApplyPendingScale();
    }

    /// <summary>
    /// Capture can end without a release event, so ApplyPendingScale is called here as well.
    /// </summary>
    private void ScaleSlider_PointerCaptureLost(object? sender, PointerCaptureLostEventArgs e)
    {
        if (DataContext is AppearanceSettingsViewModel vm)
            vm.ApplyPendingScale();
    }
}
