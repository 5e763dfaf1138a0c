/*
 * Presents a single bill's payment history and its summary statistics, built once in the
 * constructor from the supplied bill DTO. Each payment is wrapped in an item view model; when both
 * the mediator and the navigation service are present, the item's open and delete delegates are
 * routed back here. Opening a linked transaction asks the mediator for it, navigates to that
 * transaction's account, and then raises CloseRequested. Deletion is only announced through
 * DeletePaymentRequested; afterwards the caller trims the list with RemovePaymentFromList.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using MediatR;
using RenlaRa.Application.Billing.DTOs;
using RenlaRa.Application.Transactions.Queries.GetTransactionById;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Transactions;

namespace RenlaRa.Desktop.ViewModels.Bills;

/// <summary>
/// ViewModel for displaying bill payment history.
/// </summary>
public partial class BillHistoryViewModel : ViewModelBase
{
    private readonly BillReminderDto _bill;
    private readonly IMediator _mediator;
    private readonly INavigationService _navigationService;

    [ObservableProperty]
    private decimal? _averageAmount;

    [ObservableProperty]
    private decimal? _minAmount;

    [ObservableProperty]
    private decimal? _maxAmount;

    [ObservableProperty]
    private int _totalPayments;

    [ObservableProperty]
    private int _onTimePayments;

    [ObservableProperty]
    private int _latePayments;

    [ObservableProperty]
    private decimal _onTimePercentage;

    /// <summary>Fires when this panel should close after navigating to a linked transaction.</summary>
    public event Action CloseRequested;

    /// <summary>Payee name.</summary>
    public string Payee => _bill.Payee;

    /// <summary>Payment history records.</summary>
    public ObservableCollection<BillPaymentItemViewModel> Payments { get; } = new();

    /// <summary>True when there are payments.</summary>
    public bool HasPayments => Payments.Count > 0;

    /// <summary>Empty state message.</summary>
    public string EmptyMessage => "No payment history yet.";

    /// <summary>
    /// Raised with the payment id, amount and paid date so the handler has what it needs to delete
    /// it, taken from the bill's payment DTO.
    /// </summary>
    public event Action<Guid, decimal, DateOnly> DeletePaymentRequested;

    /// <summary>
    /// Both services are optional. Without either one, the items get no delegates, so their open
    /// and delete actions stay unavailable.
    /// </summary>
    public BillHistoryViewModel(BillReminderDto bill, IMediator mediator = null, INavigationService navigationService = null)
    {
        _bill = bill;
        _mediator = mediator;
        _navigationService = navigationService;
        LoadPayments();
        LoadStatistics();
    }

    /// <summary>Removes a payment from the local list without reloading bill data.</summary>
    public void RemovePaymentFromList(Guid paymentId)
    {
        var item = Payments.FirstOrDefault(p => p.Id == paymentId);
        if (item != null) Payments.Remove(item);
        // HasPayments is computed from the collection, so it has to be re-announced after a
        // removal. Only TotalPayments is adjusted, clamped at zero; the other statistics keep
        // their loaded values.
        OnPropertyChanged(nameof(HasPayments));
        TotalPayments = Math.Max(0, TotalPayments - 1);
    }

    private void LoadPayments()
    {
        Payments.Clear();

        // Newest paid date first. The list is rebuilt from the bill, so calling this again leaves
        // no duplicates.
        foreach (var payment in _bill.Payments.OrderByDescending(p => p.PaidDate))
        {
            var item = new BillPaymentItemViewModel(payment);

            // Wire navigation delegates when we have the necessary services
            if (_mediator != null && _navigationService != null)
            {
                item.OnOpenTransactionRequested = paymentId =>
                {
                    // Fire-and-forget: the delegate is synchronous, so the task is discarded and
                    // the handler does not wait for the lookup.
                    _ = OpenLinkedTransactionAsync(paymentId);
                };
                item.OnDeleteRequested = paymentId =>
                {
                    // The item only carries the id, so the amount and date are looked up in the
                    // bill. If the id is not found, nothing is raised.
                    var payDto = _bill.Payments.FirstOrDefault(p => p.Id == paymentId);
                    if (payDto != null) DeletePaymentRequested?.Invoke(paymentId, payDto.Amount, payDto.PaidDate);
                };
            }

            Payments.Add(item);
        }

        OnPropertyChanged(nameof(HasPayments));
    }

    private async Task OpenLinkedTransactionAsync(Guid paymentId)
    {
        if (_mediator == null || _navigationService == null) return;

        var payDto = _bill.Payments.FirstOrDefault(p => p.Id == paymentId);
        // Payments without a linked transaction stop here without any feedback.
        if (payDto?.LinkedTransactionId is not { } txId) return;

        var tx = await _mediator.Send(new GetTransactionByIdQuery(txId));
        // A transaction that no longer resolves ends the action silently, and the panel stays
        // open.
        if (tx == null) return;

        // Opens the transaction list for the account that owns the transaction, then closes this
        // panel.
        _navigationService.NavigateTo(typeof(TransactionListViewModel), tx.AccountId);
        CloseRequested?.Invoke();
    }

    private void LoadStatistics()
    {
        if (_bill.Statistics != null)
        {
            AverageAmount = _bill.Statistics.AverageAmount;
            MinAmount = _bill.Statistics.MinAmount;
            MaxAmount = _bill.Statistics.MaxAmount;
            TotalPayments = _bill.Statistics.TotalPayments;
            OnTimePayments = _bill.Statistics.OnTimePayments;
            LatePayments = _bill.Statistics.LatePayments;
            OnTimePercentage = _bill.Statistics.OnTimePercentage;
        }
        else
        {
            // With no statistics on the bill, the amounts become null rather than zero, so "no
            // data" stays distinct from a zero amount.
            AverageAmount = null;
            MinAmount = null;
            MaxAmount = null;
            TotalPayments = 0;
            OnTimePayments = 0;
            LatePayments = 0;
            OnTimePercentage = 0;
        }
    }

}
