using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using RenlaRa.Desktop.ViewModels.Setup;

namespace RenlaRa.Desktop.Views.Setup;

/// <summary>
/// Code-behind for the AI Setup dialog.
/// </summary>
public partial class AISetupDialog : Window
{
    public AISetupDialog()
    {
        InitializeComponent();
    }

    protected override async void OnOpened(EventArgs e)
    {
        base.OnOpened(e);

        // Dynamic height: if the window content exceeds 85% of the work area,
        // constrain it so the user can always see the full dialog
        var screen = Screens.ScreenFromWindow(this) ?? Screens.Primary;
        if (screen is not null)
        {
            var workArea = screen.WorkingArea;
            // WorkingArea is in physical pixels while Height is in device-independent units, so
            // divide by Scaling first. Example: 1440 px at scaling 1.5 gives 960, times 0.85 is
            // 816, so the 800 default fits.
            var maxHeight = (int)(workArea.Height / screen.Scaling * 0.85);
            if (Height > maxHeight)
            {
                Height = maxHeight;
            }
        }

        if (DataContext is not AISetupDialogViewModel vm) return;

        // Set before InitializeAsync so the view model can close the window once detection runs.
        vm.CloseAction = () => Close();

        // Start hardware detection
        await vm.InitializeAsync();
    }

    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);

        // The view model is disposed with the window, so it cannot be reused for another dialog
        // instance.
        if (DataContext is AISetupDialogViewModel vm)
        {
            vm.Dispose();
        }
    }
}
