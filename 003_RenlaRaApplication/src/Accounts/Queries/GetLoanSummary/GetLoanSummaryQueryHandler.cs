using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Accounts.Services;
using RenlaRa.Domain.Accounts.TypeData;

namespace RenlaRa.Application.Accounts.Queries.GetLoanSummary;

public record GetLoanSummaryQuery : IQuery<LoanSummaryReportDto>;

public class GetLoanSummaryQueryHandler : IRequestHandler<GetLoanSummaryQuery, LoanSummaryReportDto>
{
    private readonly IAccountRepository _accountRepository;

    /// <summary>
    /// Only these types are summarised here, whatever else IsLoanAccount accepts.
    /// </summary>
    private static readonly HashSet<AccountType> LoanTypes = new()
    {
        AccountType.Mortgage,
        AccountType.HELOC,
        AccountType.AutoLoan,
        AccountType.LineOfCredit
    };

    public GetLoanSummaryQueryHandler(IAccountRepository accountRepository)
    {
        _accountRepository = accountRepository;
    }

    public async Task<LoanSummaryReportDto> Handle(GetLoanSummaryQuery query, CancellationToken cancellationToken)
    {
        // Only active accounts are listed; closed loans do not appear in the totals.
        var allAccounts = await _accountRepository.GetActiveAccountsAsync(cancellationToken);
        var loanAccounts = allAccounts.Where(a => LoanTypes.Contains(a.AccountType)).ToList();

        var loans = new List<LoanSummaryDto>();

        foreach (var account in loanAccounts)
        {
            // A loan without type data still appears, with zero amounts, "Fixed" interest and
            // "Monthly" frequency as defaults.
            var loanData = account.GetTypeSpecificData<LoanAccountData>();

            var originalAmount = loanData?.OriginalAmount ?? 0m;
            var currentBalance = Math.Abs(account.CurrentBalance.Amount);
            var interestRate = loanData?.InterestRate ?? 0m;
            var termMonths = loanData?.TermMonths ?? 0;
            var paymentAmount = loanData?.PaymentAmount ?? 0m;

            decimal totalInterestEstimated = 0;
            int paymentsRemaining = 0;
            decimal percentComplete = 0;

            // The same schedule rules as the mortgage summary; a zero amount or zero term leaves
            // remaining payments and progress at zero.
            if (originalAmount > 0 && termMonths > 0)
            {
                var startDate = loanData?.LoanStartDate ?? account.OpeningDate;
                var frequency = loanData?.PaymentFrequency ?? "Monthly";
                var schedule = LoanAmortizationCalculator.GenerateSchedule(
                    originalAmount, interestRate, termMonths, startDate, frequency,
                    paymentAmount > 0 ? paymentAmount : null);

                totalInterestEstimated = schedule.Count > 0
                    ? schedule[^1].CumulativeInterest
                    : 0;

                var today = DateOnly.FromDateTime(DateTime.Today);
                int elapsedPayments = 0;
                foreach (var entry in schedule)
                {
                    if (entry.PaymentDate > today) break;
                    elapsedPayments = entry.PaymentNumber;
                }
                paymentsRemaining = schedule.Count - elapsedPayments;
                percentComplete = schedule.Count > 0
                    ? Math.Round((decimal)elapsedPayments / schedule.Count * 100m, 1)
                    : 0;
            }

            loans.Add(new LoanSummaryDto(
                account.Id.Value,
                account.Name,
                account.AccountType.ToString(),
                originalAmount,
                currentBalance,
                interestRate,
                loanData?.InterestType ?? "Fixed",
                paymentAmount,
                loanData?.PaymentFrequency ?? "Monthly",
                termMonths,
                paymentsRemaining,
                totalInterestEstimated,
                percentComplete,
                loanData?.MaturityDate,
                loanData?.LenderName));
        }

        var totalOriginal = loans.Sum(l => l.OriginalAmount);
        var totalBalance = loans.Sum(l => l.CurrentBalance);
        // Sums each loan's base payment regardless of its payment frequency.
        var totalMonthlyPayments = loans.Sum(l => l.PaymentAmount);
        // Zero-rate loans are excluded from the average; if every rate is zero, DefaultIfEmpty
        // yields a null entry that averages to zero. Example: rates 3, 5 and 0 give 4.00.
        var averageInterestRate = loans.Count > 0
            ? Math.Round(loans.Where(l => l.InterestRate > 0).DefaultIfEmpty().Average(l => l?.InterestRate ?? 0m), 2)
            : 0m;
        var totalLifetimeInterest = loans.Sum(l => l.TotalInterestEstimated);

        return new LoanSummaryReportDto(
            loans,
            totalOriginal,
            totalBalance,
            totalMonthlyPayments,
            averageInterestRate,
            totalLifetimeInterest);
    }
}
