/*
 * Answers a loan-account query by rebuilding the account's amortization schedule, then reading the
 * account's transactions and pairing each tagged payment with a scheduled entry. Transactions are
 * grouped by the loan-group tag in their memo. In each group, the first positive-amount
 * transaction gives the payment and its date, and memo text picks out the interest and escrow
 * parts. Only scheduled entries matched this way are returned, ordered by payment number.
 */
using System.Text.RegularExpressions;
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Accounts.Services;
using RenlaRa.Domain.Accounts.TypeData;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Accounts.Queries.GetLoanScheduleWithPayments;

public record GetLoanScheduleWithPaymentsQuery(Guid AccountId)
    : IQuery<LoanScheduleWithPaymentsDto>;

/// <summary>
/// Scheduled fields come straight from the calculator entry, while the nullable Actual fields come
/// from the matched transactions; this handler always sets IsPaid true and IsFuture false.
/// </summary>
public record ActualScheduleEntryDto(
    int PaymentNumber,
    DateOnly PaymentDate,
    decimal BeginningBalance,
    decimal ScheduledPayment,
    decimal ScheduledPrincipal,
    decimal ScheduledInterest,
    decimal ScheduledEscrow,
    decimal EndingBalance,
    decimal CumulativeInterest,
    bool IsPaid,
    bool IsFuture,
    decimal? ActualPayment,
    decimal? ActualInterest,
    decimal? ActualEscrow,
    Guid? TransactionId);

public record LoanScheduleWithPaymentsDto
{
    public Guid AccountId { get; init; }
    public string AccountName { get; init; } = null!;
    public List<ActualScheduleEntryDto> Entries { get; init; } = [];
}

public partial class GetLoanScheduleWithPaymentsQueryHandler
    : IRequestHandler<GetLoanScheduleWithPaymentsQuery, LoanScheduleWithPaymentsDto>
{
    private readonly IAccountRepository _accountRepository;
    private readonly ITransactionRepository _transactionRepository;

    /// <summary>
    /// Captures the 36 hex-digit-or-hyphen characters after "LoanGroup:" inside square brackets;
    /// hyphen positions are not checked, and the captured text is used unchanged as the grouping
    /// key, so letter case matters.
    /// </summary>
    [GeneratedRegex(@"\[LoanGroup:([0-9a-fA-F\-]{36})\]")]
    private static partial Regex LoanGroupTagRegex();

    public GetLoanScheduleWithPaymentsQueryHandler(
        IAccountRepository accountRepository,
        ITransactionRepository transactionRepository)
    {
        _accountRepository = accountRepository;
        _transactionRepository = transactionRepository;
    }

    public async Task<LoanScheduleWithPaymentsDto> Handle(
        GetLoanScheduleWithPaymentsQuery query,
        CancellationToken cancellationToken)
    {
        var account = await _accountRepository.GetByIdAsync(AccountId.From(query.AccountId), cancellationToken);
        // The query result type is non-nullable, yet a missing account yields null here.
        if (account is null)
            return null!;

        var loanData = account.GetTypeSpecificData<LoanAccountData>();
        // A zero or negative term or original amount also yields null, before any schedule is
        // built.
        if (loanData is null || loanData.TermMonths <= 0 || loanData.OriginalAmount <= 0)
            return null!;

        // Generate scheduled amortization table
        var loanStartDate = loanData.LoanStartDate ?? account.OpeningDate;
        var schedule = LoanAmortizationCalculator.GenerateSchedule(
            loanData.OriginalAmount,
            loanData.InterestRate,
            loanData.TermMonths,
            loanStartDate,
            loanData.PaymentFrequency,
            loanData.PaymentAmount > 0 ? loanData.PaymentAmount : null,
            loanData.RatePeriods,
            loanData.EscrowAmount ?? 0m,
            loanData.ExtraPaymentAmount);

        // Get payment transactions for this loan
        var transactions = await _transactionRepository.GetByAccountAsync(account.Id, false, cancellationToken);

        // Group transactions by loan tag
        var grouped = GroupByLoanTag(transactions);
        // With no tagged transactions, an empty entry list is returned rather than null.
        if (grouped.Count == 0)
            return new LoanScheduleWithPaymentsDto { AccountId = query.AccountId, AccountName = account.Name, Entries = [] };

        var actualEntries = new List<ActualScheduleEntryDto>();

        foreach (var (loanTag, txns) in grouped)
        {
            // The principal-bearing transaction is the first one with a positive amount
            var principalTxn = txns.FirstOrDefault(t => t.Amount.Amount > 0);
            // Interest and escrow parts are found only by memo text, and their amounts are taken
            // as absolute values further down.
            var interestTxn = txns.FirstOrDefault(t => t.Memo?.Contains("Interest portion") == true);
            var escrowTxn = txns.FirstOrDefault(t => t.Memo?.Contains("Escrow portion") == true);

            // Groups without any positive amount are skipped entirely.
            if (principalTxn is null) continue;

            var txDate = principalTxn.Date;

            // Match to closest scheduled payment by date (within 30 days)
            var scheduled = FindClosestEntry(schedule, txDate);
            if (scheduled is null) continue;

            var entryIndex = schedule.IndexOf(scheduled);
            // The first scheduled entry has no predecessor, so it starts from the original loan
            // amount; every later entry starts from the previous entry's remaining balance.
            var beginningBalance = entryIndex > 0 ? schedule[entryIndex - 1].RemainingBalance : loanData.OriginalAmount;

            // Two groups that land on the same scheduled entry each add a row with that payment
            // number.
            actualEntries.Add(new ActualScheduleEntryDto(
                scheduled.PaymentNumber,
                scheduled.PaymentDate,
                beginningBalance,
                scheduled.PaymentAmount,
                scheduled.PrincipalPortion,
                scheduled.InterestPortion,
                scheduled.EscrowPortion,
                scheduled.RemainingBalance,
                scheduled.CumulativeInterest,
                IsPaid: true,
                IsFuture: false,
                ActualPayment: principalTxn.Amount.Amount,
                ActualInterest: interestTxn is not null ? Math.Abs(interestTxn.Amount.Amount) : null,
                ActualEscrow: escrowTxn is not null ? Math.Abs(escrowTxn.Amount.Amount) : null,
                TransactionId: principalTxn.Id.Value));
        }

        // List.Sort is not stable, so rows that share a payment number come out in no set order.
        actualEntries.Sort((a, b) => a.PaymentNumber.CompareTo(b.PaymentNumber));

        return new LoanScheduleWithPaymentsDto
        {
            AccountId = query.AccountId,
            AccountName = account.Name,
            Entries = actualEntries,
        };
    }

    private static Dictionary<string, List<Transaction>> GroupByLoanTag(IEnumerable<Transaction> transactions)
    {
        // Transactions keep the order in which the repository returned them within each group.
        var result = new Dictionary<string, List<Transaction>>();

        foreach (var t in transactions)
        {
            if (string.IsNullOrEmpty(t.Memo)) continue;

            // Only the first tag in a memo counts.
            var match = LoanGroupTagRegex().Match(t.Memo);
            if (!match.Success) continue;

            var groupId = match.Groups[1].Value;
            if (!result.TryGetValue(groupId, out var list))
            {
                list = [];
                result[groupId] = list;
            }
            list.Add(t);
        }

        return result;
    }

    private static AmortizationEntry? FindClosestEntry(List<AmortizationEntry> schedule, DateOnly targetDate)
    {
        if (schedule.Count == 0) return null;

        AmortizationEntry? best = null;
        int bestDiff = int.MaxValue;

        // Linear scan over every entry. Because the comparison is strict, a tie keeps the earlier
        // entry. With payments due Jan 1 and Feb 1, a Jan 16 transaction is 15 days from Jan 1 and
        // 16 days from Feb 1, so it matches Jan 1, while Jan 17 matches Feb 1.
        foreach (var entry in schedule)
        {
            var diff = Math.Abs(entry.PaymentDate.DayNumber - targetDate.DayNumber);
            if (diff < bestDiff)
            {
                bestDiff = diff;
                best = entry;
            }
        }

        // The 30-day limit is inclusive; a transaction 31 days from the nearest entry is matched
        // to nothing.
        return bestDiff <= 30 ? best : null;
    }
}
