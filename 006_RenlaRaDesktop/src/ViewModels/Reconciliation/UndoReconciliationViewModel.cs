/*
 * Backs a confirmation dialog for undoing a completed reconciliation. Initialize must be called
 * with the history record first, because it sets the record and raises change notifications for
 * the derived display values. Confirming sends an undo command through MediatR and then invokes
 * the confirm callback, while cancelling only invokes the cancel callback.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Reconciliation.Commands.UndoReconciliation;

namespace RenlaRa.Desktop.ViewModels.Reconciliation;

public partial class UndoReconciliationViewModel : ViewModelBase
{
    private readonly ISender _sender;

    [ObservableProperty]
    private ReconciliationHistoryRecord? _record;

    [ObservableProperty]
    private bool _isProcessing;

    public string StatementPeriod => Record?.StatementDate.ToString("MMMM yyyy") ?? string.Empty;
    public string CompletedDate => Record?.CompletedDate.ToString("MMMM d, yyyy") ?? string.Empty;
    public int TransactionCount => Record?.TransactionCount ?? 0;

    public Action<ReconciliationHistoryRecord>? OnConfirm { get; set; }
    public Action? OnCancel { get; set; }

    public UndoReconciliationViewModel(ISender sender)
    {
        _sender = sender ?? throw new ArgumentNullException(nameof(sender));
    }

    public void Initialize(ReconciliationHistoryRecord record)
    {
        Record = record ?? throw new ArgumentNullException(nameof(record));
        // These derived properties read Record but are not generated observable properties, so
        // their change events are raised here by hand.
        OnPropertyChanged(nameof(StatementPeriod));
        OnPropertyChanged(nameof(CompletedDate));
        OnPropertyChanged(nameof(TransactionCount));
    }

    [RelayCommand]
    private async Task ConfirmAsync()
    {
        if (Record == null) return;

        // IsProcessing stays true for the whole send and is reset in finally even if Send throws,
        // in which case the exception propagates and OnConfirm is skipped.
        IsProcessing = true;

        try
        {
            var command = new UndoReconciliationCommand(Record.Id);
            await _sender.Send(command);
            OnConfirm?.Invoke(Record);
        }
        finally
        {
            IsProcessing = false;
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        OnCancel?.Invoke();
    }
}
