/*
 * Loads one loan's amortization schedule through a MediatR query and exposes it as bindable
 * summary figures plus a list of payment rows. LoadScheduleAsync copies the returned fields into
 * the generated observable properties and refills Entries. The Close command only forwards to the
 * OnClose callback set by the host.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Accounts.Queries.GetLoanAmortizationSchedule;

namespace RenlaRa.Desktop.ViewModels.Accounts;

public partial class LoanAmortizationViewModel : ViewModelBase
{
    private readonly IMediator _mediator;

    /// <summary>
    /// The host sets this callback to dismiss the view. If it is left null, Close does nothing.
    /// </summary>
    public Action? OnClose { get; set; }

    /// <summary>
    /// Each [ObservableProperty] field generates a public property with change notification, for
    /// example AccountName from _accountName.
    /// </summary>
    [ObservableProperty]
    private string _accountName = string.Empty;

    [ObservableProperty]
    private decimal _originalAmount;

    [ObservableProperty]
    private decimal _interestRate;

    [ObservableProperty]
    private int _termMonths;

    [ObservableProperty]
    private decimal _monthlyPayment;

    [ObservableProperty]
    private decimal _totalInterest;

    [ObservableProperty]
    private decimal _totalCost;

    [ObservableProperty]
    private int _currentPaymentNumber;

    [ObservableProperty]
    private int _remainingPayments;

    [ObservableProperty]
    private decimal _payoffProgress;

    [ObservableProperty]
    private bool _isLoading;

    public ObservableCollection<AmortizationEntryDto> Entries { get; } = [];

    public LoanAmortizationViewModel(IMediator mediator)
    {
        _mediator = mediator;
    }

    /// <summary>
    /// Calling this again for another account replaces the figures and rows. A null result leaves
    /// the previous values in place.
    /// </summary>
    public async Task LoadScheduleAsync(Guid accountId)
    {
        // IsLoading is reset in finally, so it returns to false even when Send throws. The
        // exception still propagates to the caller.
        IsLoading = true;
        try
        {
            var schedule = await _mediator.Send<LoanAmortizationScheduleDto?>(
                new GetLoanAmortizationScheduleQuery(accountId));

            if (schedule != null)
            {
                AccountName = schedule.AccountName;
                OriginalAmount = schedule.OriginalAmount;
                InterestRate = schedule.InterestRate;
                TermMonths = schedule.TermMonths;
                MonthlyPayment = schedule.MonthlyPayment;
                TotalInterest = schedule.TotalInterest;
                TotalCost = schedule.TotalCost;
                CurrentPaymentNumber = schedule.CurrentPaymentNumber;
                RemainingPayments = schedule.RemainingPayments;
                PayoffProgress = schedule.PayoffProgress;

                // Clearing first stops repeated loads from stacking duplicate rows. Adding entries
                // one at a time raises a change notification for each row.
                Entries.Clear();
                foreach (var entry in schedule.Entries)
                {
                    Entries.Add(entry);
                }
            }
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Generates a CloseCommand for binding.
    /// </summary>
    [RelayCommand]
    private void Close()
    {
        OnClose?.Invoke();
    }
}
