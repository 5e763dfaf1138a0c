/*
 * Wraps one bill payment DTO for display as a row, exposing read-only values from the DTO plus
 * their formatted text. Its two commands just pass the payment's id to delegates that the owner
 * assigns; while a delegate is unset, its command does nothing.
 */
using System;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Billing.DTOs;

namespace RenlaRa.Desktop.ViewModels.Bills;

/// <summary>
/// ViewModel for a single bill payment record.
/// </summary>
public partial class BillPaymentItemViewModel : ViewModelBase
{
    private readonly BillPaymentDto _dto;

    public BillPaymentItemViewModel(BillPaymentDto dto)
    {
        _dto = dto;
    }

    public Guid Id => _dto.Id;

    /// <summary>The bill's due date.</summary>
    public DateOnly DueDate => _dto.DueDate;
    /// <summary>
    /// Formatted with the current culture, for example "Mar 5, 2024".
    /// </summary>
    public string DueDateDisplay => _dto.DueDate.ToString("MMM d, yyyy");

    public DateOnly PaidDate => _dto.PaidDate;
    public string PaidDateDisplay => _dto.PaidDate.ToString("MMM d, yyyy");

    public decimal Amount => _dto.Amount;
    /// <summary>
    /// The "C" format uses the current culture's currency symbol and decimals.
    /// </summary>
    public string AmountDisplay => _dto.Amount.ToString("C");

    public string MethodDisplay => _dto.MethodDisplayName;

    public bool IsOnTime => _dto.IsOnTime;
    public int DaysLate => _dto.DaysLate;

    /// <summary>
    /// For example, a payment with DaysLate 3 that is not on time shows "3d late".
    /// </summary>
    public string StatusDisplay => IsOnTime ? "On time" : $"{DaysLate}d late";

    public bool HasLinkedTransaction => _dto.LinkedTransactionId.HasValue;
    public Guid? LinkedTransactionId => _dto.LinkedTransactionId;
    public string Notes => _dto.Notes;

    /// <summary>Set by BillHistoryViewModel to navigate to the linked transaction.</summary>
    public Action<Guid> OnOpenTransactionRequested { get; set; }
    /// <summary>
    /// Needs both a linked transaction id and an assigned delegate.
    /// </summary>
    public bool CanOpenTransaction => HasLinkedTransaction && OnOpenTransactionRequested != null;
    /// <summary>
    /// The toolkit generates OpenTransactionCommand from this method.
    /// </summary>
    [RelayCommand]
    private void OpenTransaction() => OnOpenTransactionRequested?.Invoke(Id);

    /// <summary>Set by BillHistoryViewModel to initiate payment deletion.</summary>
    public Action<Guid> OnDeleteRequested { get; set; }
    public bool CanDelete => OnDeleteRequested != null;
    /// <summary>
    /// Generates DeleteCommand, which only forwards the id; the owner decides how deletion happens.
    /// </summary>
    [RelayCommand]
    private void Delete() => OnDeleteRequested?.Invoke(Id);
}
