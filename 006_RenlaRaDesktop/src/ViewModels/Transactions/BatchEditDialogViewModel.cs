/*
 * Collects a payee and memo batch edit for a number of selected transactions and returns it
 * through callbacks. Apply builds a BatchEditRequest, setting each field to null when its Edit
 * flag is off, then invokes OnApplied. Cancel clears Result and invokes OnCancelled.
 */
namespace RenlaRa.Desktop.ViewModels.Transactions;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

public partial class BatchEditDialogViewModel : ViewModelBase
{
    private readonly int _selectedCount;

    public int SelectedCount => _selectedCount;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanApply))]
    [NotifyCanExecuteChangedFor(nameof(ApplyCommand))]
    private bool _editPayee;

    [ObservableProperty]
    private string _newPayee = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanApply))]
    [NotifyCanExecuteChangedFor(nameof(ApplyCommand))]
    private bool _editMemo;

    [ObservableProperty]
    private string _newMemo = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanApply))]
    [NotifyCanExecuteChangedFor(nameof(ApplyCommand))]
    private bool _isApplying;

    /// <summary>
    /// The three flags notify this property and ApplyCommand, so Apply is enabled only while
    /// nothing is applying and at least one field is flagged.
    /// </summary>
    public bool CanApply => !IsApplying && (EditPayee || EditMemo);

    public Action? OnApplied { get; set; }
    public Action? OnCancelled { get; set; }
    public BatchEditRequest? Result { get; private set; }

    public BatchEditDialogViewModel(int selectedCount)
    {
        _selectedCount = selectedCount;
    }

    [RelayCommand(CanExecute = nameof(CanApply))]
    private void Apply()
    {
        // With EditPayee on and NewPayee empty, Payee is "" rather than null.
        Result = new BatchEditRequest
        {
            Payee = EditPayee ? NewPayee : null,
            Memo = EditMemo ? NewMemo : null
        };
        // Result is set first so the callback can read it.
        OnApplied?.Invoke();
    }

    [RelayCommand]
    private void Cancel()
    {
        Result = null;
        OnCancelled?.Invoke();
    }
}

public class BatchEditRequest
{
    public string? Payee { get; init; }
    public string? Memo { get; init; }
}
