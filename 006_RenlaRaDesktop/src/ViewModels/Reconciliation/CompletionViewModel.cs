/*
 * Drives a reconciliation completion overlay that first shows a summary in confirm mode and can
 * then switch to celebration mode. Initialize loads the summary and resets to confirm mode, and
 * ShowCelebration flips the two mode flags. The commands only forward to callbacks set by the
 * host, so the view model does no completion work itself.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;

namespace RenlaRa.Desktop.ViewModels.Reconciliation;

/// <summary>
/// ViewModel for the reconciliation completion overlay.
/// Handles both confirm and celebration modes.
/// </summary>
public partial class CompletionViewModel : ViewModelBase
{
    [ObservableProperty]
    private ReconciliationSummary _summary = new();

    [ObservableProperty]
    private bool _isConfirmMode = true;

    [ObservableProperty]
    private bool _isCelebrationMode;

    public string AccountName => Summary.AccountName;
    public string StatementPeriod => Summary.StatementDate.ToString("MMMM yyyy");
    public string FormattedBalance => Summary.StatementBalance.ToString("C2");
    public int TransactionCount => Summary.TransactionCount;

    public Action? OnComplete { get; set; }
    public Action? OnCancel { get; set; }
    public Action? OnViewHistory { get; set; }

    public CompletionViewModel()
    {
    }

    public void Initialize(ReconciliationSummary summary)
    {
        Summary = summary ?? throw new ArgumentNullException(nameof(summary));
        IsConfirmMode = true;
        IsCelebrationMode = false;
        
        // The display properties read Summary on every access but are not observable themselves,
        // so they must be raised by hand each time Summary is replaced.
        OnPropertyChanged(nameof(AccountName));
        OnPropertyChanged(nameof(StatementPeriod));
        OnPropertyChanged(nameof(FormattedBalance));
        OnPropertyChanged(nameof(TransactionCount));
    }

    public void ShowCelebration()
    {
        IsConfirmMode = false;
        IsCelebrationMode = true;
    }

    [RelayCommand]
    private void Complete()
    {
        OnComplete?.Invoke();
    }

    [RelayCommand]
    private void Cancel()
    {
        OnCancel?.Invoke();
    }

    [RelayCommand]
    private void ViewHistory()
    {
        OnViewHistory?.Invoke();
    }

    /// <summary>
    /// Close reuses OnCancel, so the host sees closing and cancelling as the same action.
    /// </summary>
    [RelayCommand]
    private void Close()
    {
        OnCancel?.Invoke();
    }
}
