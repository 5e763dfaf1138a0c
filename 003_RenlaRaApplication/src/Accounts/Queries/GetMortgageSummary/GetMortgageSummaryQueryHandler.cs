using MediatR;
using System.Text.RegularExpressions;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Accounts.Services;
using RenlaRa.Domain.Accounts.TypeData;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Accounts.Queries.GetMortgageSummary;

public partial class GetMortgageSummaryQueryHandler : IRequestHandler<GetMortgageSummaryQuery, MortgageSummaryReportDto?>
{
    private readonly IAccountRepository _accountRepository;
    private readonly ITransactionRepository _transactionRepository;

    /// <summary>
    /// Captures a 36-character GUID-shaped id from a memo tag such as "[LoanGroup:&lt;id&gt;]";
    /// every transaction carrying the same id is treated as one payment.
    /// </summary>
    [GeneratedRegex(@"\[LoanGroup:([0-9a-fA-F\-]{36})\]")]
    private static partial Regex LoanGroupTagRegex();

    public GetMortgageSummaryQueryHandler(
        IAccountRepository accountRepository,
        ITransactionRepository transactionRepository)
    {
        _accountRepository = accountRepository;
        _transactionRepository = transactionRepository;
    }

    public async Task<MortgageSummaryReportDto?> Handle(GetMortgageSummaryQuery query, CancellationToken cancellationToken)
    {
        var account = await _accountRepository.GetByIdAsync(new AccountId(query.AccountId), cancellationToken);
        if (account is null || !account.AccountType.IsLoanAccount())
        {
            return null;
        }

        var loanData = account.GetTypeSpecificData<LoanAccountData>();
        if (loanData is null)
        {
            return null;
        }

        // --- Calculate mortgage summary ---
        var originalAmount = loanData.OriginalAmount;
        // Loan balances may be stored as negative liabilities, so the magnitude is used for
        // display and for equity.
        var currentBalance = Math.Abs(account.CurrentBalance.Amount);
        var interestRate = loanData.InterestRate;
        var termMonths = loanData.TermMonths;
        var paymentAmount = loanData.PaymentAmount;
        var escrowAmount = loanData.EscrowAmount ?? 0m;
        var pmiAmount = loanData.PmiAmount ?? 0m;
        var totalMonthlyPayment = paymentAmount + escrowAmount + pmiAmount;

        decimal totalInterestEstimated = 0;
        int paymentsRemaining = 0;
        decimal percentComplete = 0;

        // With no original amount or no term there is no schedule; interest, remaining payments
        // and progress stay zero.
        if (originalAmount > 0 && termMonths > 0)
        {
            var startDate = loanData.LoanStartDate ?? account.OpeningDate;
            var frequency = loanData.PaymentFrequency ?? "Monthly";
            var schedule = LoanAmortizationCalculator.GenerateSchedule(
                originalAmount, interestRate, termMonths, startDate, frequency,
                paymentAmount > 0 ? paymentAmount : null);

            totalInterestEstimated = schedule.Count > 0
                ? schedule[^1].CumulativeInterest
                : 0;

            // Calculate payments remaining based on current date
            var today = DateOnly.FromDateTime(DateTime.Today);
            // Schedule entries are in date order, so the loop stops at the first future date and
            // keeps the number of the last payment due on or before today.
            int elapsedPayments = 0;
            foreach (var entry in schedule)
            {
                if (entry.PaymentDate > today) break;
                elapsedPayments = entry.PaymentNumber;
            }
            paymentsRemaining = schedule.Count - elapsedPayments;
            // Example: 360 scheduled payments with 90 elapsed gives 25.0 percent; 270 remain.
            percentComplete = schedule.Count > 0
                ? Math.Round((decimal)elapsedPayments / schedule.Count * 100m, 1)
                : 0;
        }

        var mortgage = new MortgageSummaryDto(
            account.Id.Value,
            account.Name,
            originalAmount,
            currentBalance,
            interestRate,
            loanData.InterestType,
            paymentAmount,
            loanData.EscrowAmount,
            loanData.PmiAmount,
            totalMonthlyPayment,
            termMonths,
            paymentsRemaining,
            totalInterestEstimated,
            percentComplete,
            loanData.MaturityDate,
            loanData.LoanStartDate,
            loanData.LenderName,
            loanData.LoanNumber,
            loanData.PropertyAddress,
            loanData.PurchasePrice,
            loanData.DownPayment,
            loanData.HasPmi,
            loanData.PaymentFrequency ?? "Monthly",
            loanData.CreditLimit,
            loanData.DrawPeriodEndDate);

        // --- Build escrow adjustment history ---
        var escrowHistory = (loanData.RatePeriods ?? new List<LoanRatePeriod>())
            .OrderBy(rp => rp.EffectiveDate)
            .Select(rp => new EscrowPeriodDto(
                rp.EffectiveDate,
                rp.InterestRate,
                rp.MonthlyEscrow,
                rp.TermMonths,
                rp.Balance))
            .ToList();

        // --- Build year-by-year payment/interest/principal history from transactions ---
        var transactions = await _transactionRepository.GetByAccountAsync(
            account.Id, cancellationToken: cancellationToken);

        var paymentHistory = BuildPaymentHistory(transactions, originalAmount);
        var annualSummary = BuildAnnualSummary(paymentHistory);

        // Calculate totals
        var totalP = paymentHistory.Sum(p => p.PrincipalPortion);
        var totalI = paymentHistory.Sum(p => p.InterestPortion);
        var totalE = paymentHistory.Sum(p => p.EscrowPortion);
        var totalAll = paymentHistory.Sum(p => p.TotalAmount);
        // Equity is measured against the purchase price when known, otherwise against the loan
        // amount. Example: price 400000, balance 300000 gives 100000.
        var equity = (loanData.PurchasePrice ?? originalAmount) - currentBalance;
        decimal beginningBalance = 0;
        // Only when both price and down payment are known. Example: original 330000, price 400000,
        // down 80000 gives 330000 - 320000 = 10000, the part of the loan beyond price minus down
        // payment.
        if (loanData.PurchasePrice != null && loanData.DownPayment != null)
        {
            var calculatedLoanAmount = loanData.PurchasePrice.Value - loanData.DownPayment.Value;
            beginningBalance = originalAmount - calculatedLoanAmount;
        }

        return new MortgageSummaryReportDto(
            mortgage,
            paymentHistory,
            annualSummary,
            totalP,
            totalI,
            totalE,
            totalAll,
            equity,
            beginningBalance,
            escrowHistory);
    }

    /// <summary>
    /// Builds one row per loan group and one per untagged positive transaction, sorted by date,
    /// with a running balance that starts at the original amount.
    /// </summary>
    private static List<MortgagePaymentDto> BuildPaymentHistory(
        IReadOnlyList<Transaction> transactions,
        decimal originalAmount)
    {
        var payments = new List<MortgagePaymentDto>();

        // Pair sub-transactions by loan group
        var loanGroups = new Dictionary<string, List<Transaction>>();
        var standaloneTxns = new List<Transaction>();

        foreach (var txn in transactions)
        {
            // Without a memo there can be no group tag; only positive amounts count as standalone
            // payments, so negative ones are dropped.
            if (string.IsNullOrEmpty(txn.Memo))
            {
                if (txn.Amount.Amount > 0)
                    standaloneTxns.Add(txn);
                continue;
            }

            var match = LoanGroupTagRegex().Match(txn.Memo);
            if (match.Success)
            {
                var groupId = match.Groups[1].Value;
                if (!loanGroups.ContainsKey(groupId))
                    loanGroups[groupId] = new List<Transaction>();
                loanGroups[groupId].Add(txn);
            }
            else if (txn.Amount.Amount > 0)
            {
                standaloneTxns.Add(txn);
            }
        }

        foreach (var group in loanGroups.Values)
        {
            // The first positive transaction in a group is the payment itself; a group with no
            // positive transaction produces no row.
            var payment = group.FirstOrDefault(t => t.Amount.Amount > 0);
            if (payment is null) continue;

            // Interest and escrow legs are found by keyword in payee or memo, case-insensitively;
            // a leg matching both words is counted in both.
            var interest = group
                .Where(t => (t.PayeeDisplayName?.Contains("Interest", StringComparison.OrdinalIgnoreCase) ?? false)
                    || (t.Memo?.Contains("Interest", StringComparison.OrdinalIgnoreCase) ?? false))
                .Sum(t => Math.Abs(t.Amount.Amount));

            var escrow = group
                .Where(t => (t.PayeeDisplayName?.Contains("Escrow", StringComparison.OrdinalIgnoreCase) ?? false)
                    || (t.Memo?.Contains("Escrow", StringComparison.OrdinalIgnoreCase) ?? false))
                .Sum(t => Math.Abs(t.Amount.Amount));

            var total = Math.Abs(payment.Amount.Amount);
            // Principal is what remains of the payment after interest and escrow, floored at zero
            // so mislabelled legs never make it negative.
            var principal = Math.Max(0m, total - interest - escrow);

            payments.Add(new MortgagePaymentDto(
                DateOnly.FromDateTime(payment.Date.ToDateTime(TimeOnly.MinValue)),
                payment.PayeeDisplayName ?? "Payment",
                total,
                principal,
                interest,
                escrow,
                0));
        }

        foreach (var txn in standaloneTxns)
        {
            // A standalone transaction never holds a group tag, so this check finds no match in
            // practice and every standalone row is added.
            if (!loanGroups.Values.Any(g => g.Contains(txn)))
            {
                payments.Add(new MortgagePaymentDto(
                    DateOnly.FromDateTime(txn.Date.ToDateTime(TimeOnly.MinValue)),
                    txn.PayeeDisplayName ?? "Payment",
                    Math.Abs(txn.Amount.Amount),
                    0, 0, 0, 0));
            }
        }

        // The running balance depends on date order, so sorting must come before the balance loop.
        payments = payments.OrderBy(p => p.Date).ToList();

        var runningBalance = originalAmount;
        for (int i = 0; i < payments.Count; i++)
        {
            // Standalone rows carry zero principal and leave the balance unchanged.
            runningBalance -= payments[i].PrincipalPortion;
            payments[i] = payments[i] with { RunningBalance = runningBalance };
        }

        return payments;
    }

    /// <summary>
    /// Groups by calendar year, oldest first; each year's closing balance is the running balance of
    /// its latest payment.
    /// </summary>
    private static List<MortgageAnnualInterestDto> BuildAnnualSummary(
        IReadOnlyList<MortgagePaymentDto> payments)
    {
        if (payments.Count == 0)
            return new List<MortgageAnnualInterestDto>();

        return payments
            .GroupBy(p => p.Date.Year)
            .OrderBy(g => g.Key)
            .Select(g => new MortgageAnnualInterestDto(
                g.Key,
                g.Sum(p => p.InterestPortion),
                g.Sum(p => p.PrincipalPortion),
                g.Sum(p => p.EscrowPortion),
                g.Sum(p => p.TotalAmount),
                g.Count(),
                g.OrderByDescending(p => p.Date).First().RunningBalance))
            .ToList();
    }
}
