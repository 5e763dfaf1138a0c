/*
 * Wraps one PLLineItem and passes its values straight through as read-only properties. The
 * constructor copies the item's transactions into detail view models. The display text and the
 * up/down flags both come from the item's ChangePercent. The optional SelectCommand is kept so the
 * view can bind it for drill-down.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;

namespace RenlaRa.Desktop.ViewModels.Reports;

/// <summary>
/// View model for a single P&L line item with drill-down support.
/// </summary>
public class PLLineItemViewModel : ViewModelBase
{
    private readonly PLLineItem _lineItem;

    public string Name => _lineItem.Name;
    public string? Subcategory => _lineItem.Subcategory;
    public decimal CurrentAmount => _lineItem.CurrentAmount;
    public decimal? ComparisonAmount
        => _lineItem.ComparisonAmount;
    public decimal? ChangePercent
        => _lineItem.ChangePercent;

    /// <summary>
    /// Uses the same format as the group row: no value shows a dash, a gain gets an explicit plus,
    /// and F0 rounds, so -4.4 shows as "-4%".
    /// </summary>
    public string ChangePercentDisplay
        => ChangePercent.HasValue
            ? $"{(ChangePercent.Value >= 0 ? "+" : "")}{ChangePercent.Value:F0}%"
            : "—";

    /// <summary>
    /// A change of exactly zero, or no change value, leaves both this flag and IsNegativeChange
    /// false.
    /// </summary>
    public bool IsPositiveChange
        => ChangePercent.HasValue && ChangePercent.Value > 0;
    public bool IsNegativeChange
        => ChangePercent.HasValue && ChangePercent.Value < 0;
    public bool IsSubtotal => _lineItem.IsSubtotal;
    public bool IsTotal => _lineItem.IsTotal;
    public bool IsGrandTotal => _lineItem.IsGrandTotal;
    public int IndentLevel => _lineItem.IndentLevel;
    public bool HasTransactions => _lineItem.HasTransactions;
    public int TransactionCount => _lineItem.TransactionCount;
    public bool IsClickable => _lineItem.IsClickable;
    public IRelayCommand<PLLineItemViewModel>? SelectCommand { get; }

    public ObservableCollection<PLTransactionDetailViewModel> Transactions { get; } = [];

    /// <summary>
    /// selectCommand may be null, in which case nothing is bound for selecting this row.
    /// </summary>
    public PLLineItemViewModel(PLLineItem lineItem, IRelayCommand<PLLineItemViewModel>? selectCommand = null)
    {
        _lineItem = lineItem;
        SelectCommand = selectCommand;

        // Transactions are copied only here, so this collection shows the item's transactions as
        // they were when this object was built.
        foreach (var txn in lineItem.Transactions)
        {
            Transactions.Add(new PLTransactionDetailViewModel
            {
                TransactionId = txn.TransactionId,
                Date = txn.Date,
                Payee = txn.Payee,
                Category = txn.Category,
                Amount = txn.Amount,
                AccountName = txn.AccountName
            });
        }
    }
}
