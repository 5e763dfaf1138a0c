/*
 * Loads one account, reads its loan data and builds a full amortization schedule with
 * LoanAmortizationCalculator. It then sums totals and measures progress against today's date, and
 * returns them in a DTO. It returns null when the account is missing, has no loan data, or has no
 * positive term or amount. The handler holds only the repository and keeps no other state between
 * calls.
 */
using MediatR;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Common;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Accounts.Services;
using RenlaRa.Domain.Accounts.TypeData;

namespace RenlaRa.Application.Accounts.Queries.GetLoanAmortizationSchedule;

public class GetLoanAmortizationScheduleQueryHandler : IRequestHandler<GetLoanAmortizationScheduleQuery, LoanAmortizationScheduleDto>
{
    private readonly IAccountRepository _accountRepository;

    public GetLoanAmortizationScheduleQueryHandler(IAccountRepository accountRepository)
    {
        _accountRepository = accountRepository;
    }

    public async Task<LoanAmortizationScheduleDto?> Handle(
        GetLoanAmortizationScheduleQuery query,
        CancellationToken cancellationToken)
    {
        var account = await _accountRepository.GetByIdAsync(
            AccountId.From(query.AccountId),
            cancellationToken);

        if (account is null)
            return null;

        var loanData = account.GetTypeSpecificData<LoanAccountData>();
        // Keeps a zero or negative term or principal away from the calculator; such loans get
        // null, the same as a missing account.
        if (loanData is null || loanData.TermMonths <= 0 || loanData.OriginalAmount <= 0)
            return null;

        // Schedule dates fall back to the account's opening date when no loan start date is
        // stored.
        var startDate = loanData.LoanStartDate ?? account.OpeningDate;

        // Include rate periods for variable-rate loans
        var schedule = LoanAmortizationCalculator.GenerateSchedule(
            loanData.OriginalAmount,
            loanData.InterestRate,
            loanData.TermMonths,
            startDate,
            loanData.PaymentFrequency,
            loanData.PaymentAmount > 0 ? loanData.PaymentAmount : null,
            loanData.RatePeriods,
            loanData.EscrowAmount ?? 0m,
            loanData.ExtraPaymentAmount);

        // The last entry's cumulative interest is the loan's total interest, and an empty schedule
        // gives zero. For example, 10000 borrowed with 1500 total interest gives a total cost of
        // 11500, which does not count escrow.
        var totalInterest = schedule.Count > 0 ? schedule[^1].CumulativeInterest : 0m;
        var totalCost = loanData.OriginalAmount + totalInterest;
        // Computed from amount, rate and term alone. It can therefore differ from the stored
        // payment amount, escrow or extra payments that shaped the schedule above.
        var monthlyPayment = LoanAmortizationCalculator.CalculateMonthlyPayment(
            loanData.OriginalAmount, loanData.InterestRate, loanData.TermMonths);

        // Calculate current payment number based on today's date vs schedule
        var today = DateOnly.FromDateTime(DateTime.Today);
        var currentPaymentNumber = 0;
        // Takes the number of the last entry dated on or before today and stops at the first later
        // date. The value stays 0 when no payment has come due yet.
        foreach (var entry in schedule)
        {
            if (entry.PaymentDate <= today)
                currentPaymentNumber = entry.PaymentNumber;
            else
                break;
        }

        var remainingPayments = schedule.Count - currentPaymentNumber;
        // For example, 12 of 360 payments made gives 12 / 360 * 100 = 3.33…, rounded to 3.3. An
        // empty schedule gives 0 and avoids dividing by zero.
        var payoffProgress = schedule.Count > 0
            ? Math.Round((decimal)currentPaymentNumber / schedule.Count * 100, 1)
            : 0m;

        var entries = schedule.Select(e => new AmortizationEntryDto(
            e.PaymentNumber,
            e.PaymentDate,
            e.PaymentAmount,
            e.PrincipalPortion,
            e.InterestPortion,
            e.EscrowPortion,
            e.ExtraPayment,
            e.RemainingBalance,
            e.CumulativeInterest,
            e.CumulativePrincipal)).ToList();

        return new LoanAmortizationScheduleDto
        {
            AccountId = query.AccountId,
            AccountName = account.Name,
            OriginalAmount = loanData.OriginalAmount,
            InterestRate = loanData.InterestRate,
            TermMonths = loanData.TermMonths,
            MonthlyPayment = monthlyPayment,
            TotalInterest = totalInterest,
            TotalCost = totalCost,
            CurrentPaymentNumber = currentPaymentNumber,
            RemainingPayments = remainingPayments,
            PayoffProgress = payoffProgress,
            Entries = entries
        };
    }
}
