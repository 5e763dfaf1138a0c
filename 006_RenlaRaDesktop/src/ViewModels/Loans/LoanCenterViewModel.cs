using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using MediatR;
using RenlaRa.Application.Accounts.Queries.GetLoanSummary;

namespace RenlaRa.Desktop.ViewModels.Loans;

/// <summary>
/// The loan center: one card per active loan account, with its balance, rate and payoff figures.
/// </summary>
public partial class LoanCenterViewModel : ViewModelBase
{
    private readonly IMediator _mediator;

    public ObservableCollection<LoanAccountCardViewModel> Loans { get; } = [];

    /// <summary>
    /// "1 LOAN" or "3 LOANS".
    /// </summary>
    [ObservableProperty]
    private string _loanCountDisplay = "0 LOANS";

    public LoanCenterViewModel(IMediator mediator)
    {
        _mediator = mediator;
    }

    public void OnNavigatedTo(object? parameter)
    {
        // Errors are caught inside LoadLoansAsync and shown through SetError.
        _ = LoadLoansAsync();
    }

    private async Task LoadLoansAsync()
    {
        IsLoading = true;
        ClearError();
        try
        {
            var summary = await _mediator.Send(new GetLoanSummaryQuery());

            Loans.Clear();
            foreach (var loan in summary.Loans)
            {
                Loans.Add(new LoanAccountCardViewModel
                {
                    AccountId = loan.AccountId,
                    AccountName = loan.Name,
                    AccountType = loan.AccountType,
                    OriginalAmount = loan.OriginalAmount,
                    CurrentBalance = loan.CurrentBalance,
                    InterestRate = loan.InterestRate,
                    InterestType = loan.InterestType,
                    PaymentAmount = loan.PaymentAmount,
                    PaymentFrequency = loan.PaymentFrequency,
                    TermMonths = loan.TermMonths,
                    RemainingPayments = loan.RemainingPayments,
                    PayoffProgress = loan.PayoffProgress,
                    MaturityDate = loan.MaturityDate,
                    LenderName = loan.LenderName,
                });
            }

            LoanCountDisplay = $"{Loans.Count} LOAN{(Loans.Count == 1 ? "" : "S")}";
        }
        catch (Exception ex)
        {
            SetError($"Failed to load loans: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }
}
