using System.Collections.ObjectModel;
using RenlaRa.Domain.Tax;

namespace RenlaRa.Desktop.ViewModels.Reports;

/// <summary>
/// View model wrapper for an expandable Schedule C line item,
/// including the transactions that contribute to it.
/// </summary>
public class ScheduleCLineItemViewModel : ViewModelBase
{
    private readonly ScheduleCLineItem _lineItem;

    /// <summary>
    /// selectCommand may be null, leaving the line with no expand action; isIncome only affects
    /// ColoredAmount.
    /// </summary>
    public ScheduleCLineItemViewModel(ScheduleCLineItem lineItem, CommunityToolkit.Mvvm.Input.IRelayCommand<ScheduleCLineItemViewModel>? selectCommand = null, bool isIncome = false)
    {
        _lineItem = lineItem;
        SelectCommand = selectCommand;
        // Income keeps its sign and expenses are negated so the view can colour by sign, e.g. a
        // 250 expense shows as -250. Zero is kept as 0 so it never shows as a negative zero or
        // takes a colour.
        ColoredAmount = Amount == 0 ? 0 : isIncome ? Amount : -Amount;

        // Details are copied once here, so the rows reflect the line item as it was at
        // construction and do not follow later changes to its transaction list.
        foreach (var tx in lineItem.Transactions)
        {
            Transactions.Add(new ScheduleCTransactionDetailViewModel
            {
                TransactionId = tx.TransactionId,
                Date = tx.Date,
                Payee = tx.Payee,
                Category = tx.Category,
                Amount = tx.Amount,
                AccountName = tx.AccountName
            });
        }
    }

    #region Properties

    /// <summary>
    /// Gets the Schedule C line identifier.
    /// </summary>
    public ScheduleCLine Line => _lineItem.Line;

    /// <summary>
    /// Gets the line number display text (e.g., "Line 2", "Part III").
    /// </summary>
    public string LineNumberDisplay => _lineItem.LineNumberDisplay;

    /// <summary>
    /// Gets the display name for the line.
    /// </summary>
    public string Description => _lineItem.Description;

    /// <summary>
    /// Gets the total amount for this line item.
    /// </summary>
    public decimal Amount => _lineItem.Amount;

    /// <summary>
    /// Gets the amount signed for display: positive for income, negated for expenses.
    /// </summary>
    public decimal ColoredAmount { get; }

    /// <summary>
    /// Gets the number of transactions contributing to this line item.
    /// </summary>
    public int TransactionCount => _lineItem.TransactionCount;

    /// <summary>
    /// Gets whether this line has associated transactions (clickable).
    /// </summary>
    public bool HasTransactions => _lineItem.HasTransactions;

    /// <summary>
    /// Gets whether this is a summary (non-clickable) line item.
    /// </summary>
    public bool IsSummaryLine => _lineItem.IsSummaryLine;

    /// <summary>
    /// Gets whether this line can be expanded to show transactions.
    /// </summary>
    public bool IsClickable => _lineItem.IsClickable;

    /// <summary>
    /// Gets the percentage of this expense that is tax-deductible (e.g., 50 for meals).
    /// </summary>
    public decimal DeductiblePercentage => _lineItem.DeductiblePercentage;

    /// <summary>
    /// Gets whether this line has a non-100% deduction rate.
    /// </summary>
    public bool HasDeductionNote => DeductiblePercentage < 100m;

    /// <summary>
    /// Gets a user-friendly deduction note (e.g., "(50% deductible)") or empty string.
    /// </summary>
    public string DeductionNote => HasDeductionNote ? $"({DeductiblePercentage}% deductible)" : string.Empty;

    /// <summary>
    /// Transactions contributing to this line item.
    /// </summary>
    public ObservableCollection<ScheduleCTransactionDetailViewModel> Transactions { get; } = new();

    /// <summary>
    /// Command invoked when user selects (expands/collapses) this line item.
    /// </summary>
    public CommunityToolkit.Mvvm.Input.IRelayCommand<ScheduleCLineItemViewModel>? SelectCommand { get; }

    #endregion
}
