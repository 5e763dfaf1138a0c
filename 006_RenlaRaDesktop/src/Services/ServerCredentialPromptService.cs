/*
 * Shows a modal credential dialog over the desktop main window and turns the view model's final
 * state into the result. Without a main window, it returns Cancelled and shows nothing.
 */
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using RenlaRa.Desktop.ViewModels.Dialogs;
using RenlaRa.Desktop.Views.Dialogs;

namespace RenlaRa.Desktop.Services;

public sealed class ServerCredentialPromptService : IServerCredentialPromptService
{
    public async Task<ServerCredentialResult> PromptAsync(ServerCredentialRequest request)
    {
        var owner =
            (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;

        if (owner is null)
            return ServerCredentialResult.Cancelled;

        var vm = new ServerCredentialPromptViewModel(request);
        var dialog = new ServerCredentialPromptDialog { DataContext = vm };
        // ToResult runs only after the modal dialog closes.
        await dialog.ShowDialog(owner);
        return vm.ToResult();
    }
}
