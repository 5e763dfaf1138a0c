/*
 * Compares a loan's normal amortization with one where an extra amount is added to each payment.
 * It builds two LoanAmortizationCalculator schedules from the same amount, rate, term, start date
 * and frequency. Payoff dates, total interest and the count of payments saved come from the last
 * entries and lengths of the two schedules. Their balances are then sampled into about 24
 * comparison rows and returned in a DTO. A missing account, or loan data without a positive term
 * or amount, yields null.
 */
using MediatR;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Common;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Accounts.Services;
using RenlaRa.Domain.Accounts.TypeData;

namespace RenlaRa.Application.Accounts.Queries.GetLoanPayoffProjection;

public class GetLoanPayoffProjectionQueryHandler : IRequestHandler<GetLoanPayoffProjectionQuery, LoanPayoffProjectionDto>
{
    private readonly IAccountRepository _accountRepository;

    public GetLoanPayoffProjectionQueryHandler(IAccountRepository accountRepository)
    {
        _accountRepository = accountRepository;
    }

    public async Task<LoanPayoffProjectionDto?> Handle(
        GetLoanPayoffProjectionQuery query,
        CancellationToken cancellationToken)
    {
        var account = await _accountRepository.GetByIdAsync(
            AccountId.From(query.AccountId),
            cancellationToken);

        if (account is null)
            return null;

        var loanData = account.GetTypeSpecificData<LoanAccountData>();
        if (loanData is null || loanData.TermMonths <= 0 || loanData.OriginalAmount <= 0)
            return null;

        var startDate = loanData.LoanStartDate ?? account.OpeningDate;
        var paymentFrequency = loanData.PaymentFrequency ?? "Monthly";

        // Current schedule
        var monthlyPayment = loanData.PaymentAmount > 0
            ? loanData.PaymentAmount
            : LoanAmortizationCalculator.CalculateMonthlyPayment(
                loanData.OriginalAmount, loanData.InterestRate, loanData.TermMonths);

        // The payment is the stored one when positive, otherwise the computed one. Rate periods,
        // escrow and the stored extra payment are not passed, so the two schedules differ only in
        // payment amount.
        var currentSchedule = LoanAmortizationCalculator.GenerateSchedule(
            loanData.OriginalAmount,
            loanData.InterestRate,
            loanData.TermMonths,
            startDate,
            paymentFrequency,
            monthlyPayment);

        // Accelerated schedule (with extra payment)
        var acceleratedPayment = monthlyPayment + query.ExtraMonthlyPayment;
        var acceleratedSchedule = LoanAmortizationCalculator.GenerateSchedule(
            loanData.OriginalAmount,
            loanData.InterestRate,
            loanData.TermMonths,
            startDate,
            paymentFrequency,
            acceleratedPayment);

        var currentPayoffDate = currentSchedule.Count > 0
            ? currentSchedule[^1].PaymentDate
            : startDate;

        var acceleratedPayoffDate = acceleratedSchedule.Count > 0
            ? acceleratedSchedule[^1].PaymentDate
            : startDate;

        var currentTotalInterest = currentSchedule.Count > 0
            ? currentSchedule[^1].CumulativeInterest
            : 0m;

        var acceleratedTotalInterest = acceleratedSchedule.Count > 0
            ? acceleratedSchedule[^1].CumulativeInterest
            : 0m;

        // Counts schedule entries saved; this equals months only when entries are one month apart.
        var monthsSaved = currentSchedule.Count - acceleratedSchedule.Count;

        // Build comparison entries: sample every N entries to keep the list manageable
        var maxEntries = Math.Max(currentSchedule.Count, acceleratedSchedule.Count);
        // For example, 360 entries gives step 15 and rows at indices 0, 15, …, 345, which is 24
        // rows. Up to 47 entries, integer division gives step 1 and every entry becomes a row.
        var step = Math.Max(1, maxEntries / 24); // max ~24 rows
        var comparisonEntries = new List<PayoffComparisonEntry>();

        for (var idx = 0; idx < maxEntries; idx += step)
        {
            // Past the end of a shorter schedule its balance shows as 0, meaning that loan is paid
            // off.
            var currentBalance = idx < currentSchedule.Count
                ? currentSchedule[idx].RemainingBalance
                : 0m;
            var acceleratedBalance = idx < acceleratedSchedule.Count
                ? acceleratedSchedule[idx].RemainingBalance
                : 0m;
            // Row dates come from the current schedule; past its end, its final date is reused.
            var entryDate = idx < currentSchedule.Count
                ? currentSchedule[idx].PaymentDate
                : currentSchedule[^1].PaymentDate;

            // Payment numbers are 1-based, so the row at index idx is payment idx + 1.
            comparisonEntries.Add(new PayoffComparisonEntry(
                idx + 1,
                entryDate,
                currentBalance,
                acceleratedBalance));
        }

        // Always include the last entry
        if (comparisonEntries.Count == 0 || comparisonEntries[^1].PaymentNumber != maxEntries)
        {
            // Adds a closing row numbered maxEntries with both balances 0 unless sampling already
            // ended on it. With 360 entries the last sampled row is 346, so row 360 is appended.
            // With no entries at all, this is a lone row numbered 0 dated at the start date.
            comparisonEntries.Add(new PayoffComparisonEntry(
                maxEntries,
                currentSchedule.Count > 0 ? currentSchedule[^1].PaymentDate : startDate,
                0m,
                0m));
        }

        // CurrentBalance drops the sign of the account balance. ExtraPayment is the query's
        // amount, while StoredExtraPayment is the one saved on the loan, which neither schedule
        // here uses. InterestSaved is current minus accelerated total interest.
        return new LoanPayoffProjectionDto
        {
            AccountId = query.AccountId,
            AccountName = account.Name,
            CurrentBalance = Math.Abs(account.CurrentBalance.Amount),
            InterestRate = loanData.InterestRate,
            CurrentPayment = monthlyPayment,
            ExtraPayment = query.ExtraMonthlyPayment,
            StoredExtraPayment = loanData.ExtraPaymentAmount,
            CurrentPayoffDate = currentPayoffDate,
            AcceleratedPayoffDate = acceleratedPayoffDate,
            CurrentTotalInterest = currentTotalInterest,
            AcceleratedTotalInterest = acceleratedTotalInterest,
            InterestSaved = currentTotalInterest - acceleratedTotalInterest,
            MonthsSaved = monthsSaved,
            ComparisonSchedule = comparisonEntries
        };
    }
}
