/*
 * Code-behind for a status bar that turns taps on the PDF service indicator and the reconciled
 * lock into commands on the AppShellViewModel held in DataContext; with any other DataContext, the
 * handlers do nothing.
 */
using Avalonia.Controls;
using RenlaRa.Desktop.ViewModels.Shell;

namespace RenlaRa.Desktop.Views.Shell
{
    public partial class StatusBar : UserControl
    {
        public StatusBar()
        {
            InitializeComponent();
        }

        private void OnPdfServiceTapped(object? sender, Avalonia.Input.TappedEventArgs e)
        {
            // A single tap only starts the service while IsPythonServiceRunning is false and no
            // restart is under way.
            if (DataContext is AppShellViewModel vm && !vm.IsPythonServiceRunning && !vm.IsPdfServiceRestarting)
            {
                vm.StartPdfServiceCommand.Execute(null);
            }
        }

        private void OnPdfServiceDoubleTapped(object? sender, Avalonia.Input.TappedEventArgs e)
        {
            // A double tap restarts whether or not the service is running, but is ignored during a
            // restart.
            if (DataContext is AppShellViewModel vm && !vm.IsPdfServiceRestarting)
            {
                vm.RestartPdfServiceCommand.Execute(null);
            }
        }

        private void OnReconciledLockTapped(object? sender, Avalonia.Input.TappedEventArgs e)
        {
            if (DataContext is AppShellViewModel vm)
            {
                // The lock has no guard: each tap flips it.
                vm.ToggleReconciledLockCommand.Execute(null);
            }
        }
    }
}
