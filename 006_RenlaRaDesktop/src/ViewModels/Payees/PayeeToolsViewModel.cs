/*
 * Runs the payee tools panel, which holds one merge tab built on the same mediator.
 * InitializeAsync loads the merge report, and the Refresh command repeats that load. If loading
 * fails, the error is shown as a notification and the panel closes through OnClose.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;

namespace RenlaRa.Desktop.ViewModels.Payees;

/// <summary>
/// Payee Tools tab with the Merge sub-tab.
/// </summary>
public partial class PayeeToolsViewModel : ViewModelBase
{
    private readonly IMediator _mediator;

    [ObservableProperty]
    private bool _isLoading;

    public PayeeMergeTabViewModel MergeTab { get; }

    public Action? OnClose { get; set; }

    public PayeeToolsViewModel(IMediator mediator)
    {
        _mediator = mediator;
        MergeTab = new PayeeMergeTabViewModel(mediator);
    }

    // Parameterless constructor for design-time support
    public PayeeToolsViewModel()
    {
        // With no mediator, InitializeAsync returns early and loads nothing.
        _mediator = null!;
        MergeTab = new PayeeMergeTabViewModel();
    }

    public async Task InitializeAsync()
    {
        if (_mediator == null)
        {
            return;
        }

        IsLoading = true;
        try
        {
            await MergeTab.LoadReportAsync();
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "initialize payee tools", showNotification: true);
            // This also runs when a Refresh fails, so a failed reload closes the panel.
            OnClose?.Invoke();
        }
        finally
        {
            // Cleared in finally so the loading flag resets on success and on failure.
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task RefreshAsync()
    {
        await InitializeAsync();
    }

    [RelayCommand]
    private void Close()
    {
        OnClose?.Invoke();
    }
}
