/*
 * Holds one transaction search result as fixed data, plus a selection flag that raises change
 * notifications and display strings built from the amount and date.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Loans;

public partial class TransactionSearchResultViewModel : ObservableObject
{
    public Guid Id { get; init; }
    public DateOnly Date { get; init; }
    public string PayeeName { get; init; } = string.Empty;
    public decimal Amount { get; init; }
    /// <summary>
    /// Drops the sign, so an amount of -42.50 gives 42.50.
    /// </summary>
    public decimal AbsoluteAmount => Math.Abs(Amount);
    public string? Memo { get; init; }
    public string Status { get; init; } = string.Empty;
    public string? AccountName { get; init; }
    public Guid AccountId { get; init; }

    [ObservableProperty]
    private bool _isSelected;

    /// <summary>
    /// The "C" format uses the current culture's currency symbol and keeps a negative sign.
    /// </summary>
    public string AmountDisplay => Amount.ToString("C");
    public string AbsoluteAmountDisplay => AbsoluteAmount.ToString("C");
    public string DateDisplay => Date.ToString("MMM d, yyyy");
}
