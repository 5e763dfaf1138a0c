/*
 * Considers only positive candidate amounts, and only existing transactions flagged as linked to
 * an invoice payment that have a positive amount within tolerance. Among those inside the date
 * window the closest date wins, and ties keep the first one listed. Confidence is 95 less one per
 * day apart, but never below MinConfidencePercent, so the threshold never rejects a transaction
 * that falls inside the window.
 */
namespace RenlaRa.Application.Import.Matching.Handlers;

/// <summary>
/// Matches an incoming deposit to a register deposit recorded for an invoice payment: same
/// amount (within AmountTolerance), dated within DateToleranceDays. The payee is not compared,
/// since banks show the payer's name and the register shows the customer's.
/// </summary>
public class InvoicePaymentDepositMatchingHandler : ITransactionMatchingHandler
{
    public string Name => "InvoicePaymentDeposit";

    public int Priority => 2;

    public Task<TransactionMatchResult?> TryMatchAsync(
        MatchCandidate candidate,
        IReadOnlyList<ExistingTransaction> existingTransactions,
        MatchingOptions options,
        CancellationToken ct = default)
    {
        // Zero and negative candidate amounts return at once, so this handler never matches
        // withdrawals.
        if (candidate.Amount <= 0)
        {
            return Task.FromResult<TransactionMatchResult?>(null);
        }

        TransactionMatchResult? best = null;
        var bestDays = int.MaxValue;

        foreach (var existing in existingTransactions)
        {
            ct.ThrowIfCancellationRequested();

            if (!existing.IsLinkedToInvoicePayment || existing.Amount <= 0 ||
                Math.Abs(existing.Amount - candidate.Amount) > options.AmountTolerance)
            {
                continue;
            }

            var days = Math.Abs(candidate.Date.DayNumber - existing.Date.DayNumber);
            if (days > options.DateToleranceDays || days >= bestDays)
            {
                continue;
            }

            bestDays = days;
            // Example: 4 days apart gives 91; if MinConfidencePercent is 93, Math.Max raises the
            // confidence to 93 instead of rejecting the match.
            best = new TransactionMatchResult
            {
                MatchedTransactionId = existing.Id,
                ConfidencePercent = Math.Max(options.MinConfidencePercent, 95 - days),
                MatchType = "InvoicePaymentDeposit",
                HandlerName = Name,
                MatchReasons =
                [
                    $"Deposit of {candidate.Amount:C} matches a recorded invoice payment",
                    days == 0 ? $"Same date: {candidate.Date:d}" : $"Date within {days} day(s): {candidate.Date:d} vs {existing.Date:d}"
                ]
            };
        }

        return Task.FromResult(best);
    }
}
