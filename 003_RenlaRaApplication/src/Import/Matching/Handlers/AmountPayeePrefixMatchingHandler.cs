/*
 * Finds the existing transaction closest in date whose amount is within tolerance and whose payee
 * shares a prefix with the candidate's normalized payee, as judged by PayeeSimilarityHelper. A
 * single pass keeps the best result and its day distance. A later transaction replaces it only
 * when strictly closer, so ties go to the one listed first. Returns null when nothing qualifies.
 */
namespace RenlaRa.Application.Import.Matching.Handlers;

/// <summary>
/// Matches on amount (within AmountTolerance), date (within DateToleranceDays) and the first
/// PayeePrefixLength characters of the normalized payee against the existing original name,
/// display name or memo. Confidence is 92 on the same day, 2 less per day apart; the closest
/// date wins.
/// </summary>
public class AmountPayeePrefixMatchingHandler : ITransactionMatchingHandler
{
    public string Name => "AmountPayeePrefix";

    public int Priority => 5;

    public Task<TransactionMatchResult?> TryMatchAsync(
        MatchCandidate candidate,
        IReadOnlyList<ExistingTransaction> existingTransactions,
        MatchingOptions options,
        CancellationToken ct = default)
    {
        var payee = PayeeSimilarityHelper.NormalizePayee(candidate.PayeeName);
        TransactionMatchResult? best = null;
        // Starts at int.MaxValue so that the first transaction passing every test counts as
        // closer.
        var bestDays = int.MaxValue;

        foreach (var existing in existingTransactions)
        {
            ct.ThrowIfCancellationRequested();

            if (Math.Abs(existing.Amount - candidate.Amount) > options.AmountTolerance)
            {
                continue;
            }

            var days = Math.Abs(candidate.Date.DayNumber - existing.Date.DayNumber);
            // Rows no closer than the current best are skipped before the prefix check, which
            // spares that work and keeps the earlier of two equally close rows.
            if (days > options.DateToleranceDays || days >= bestDays)
            {
                continue;
            }

            var (matched, field, prefix) = PayeeSimilarityHelper.TryPrefixMatchAnyField(payee, existing, options.PayeePrefixLength);
            // Example: 3 days apart gives 92 - 6 = 86, which is dropped when MinConfidencePercent
            // is 90; at 1 day apart the score is 90, which passes.
            var confidence = 92 - 2 * days;
            if (!matched || confidence < options.MinConfidencePercent)
            {
                continue;
            }

            // bestDays changes only after a full match, so a closer row that failed the prefix
            // test doesn't block later rows.
            bestDays = days;
            best = new TransactionMatchResult
            {
                MatchedTransactionId = existing.Id,
                ConfidencePercent = confidence,
                MatchType = "AmountPayeePrefix",
                HandlerName = Name,
                MatchReasons =
                [
                    $"Same amount: {candidate.Amount:C}",
                    $"Payee starts alike ('{prefix}', {field})",
                    days == 0 ? $"Same date: {candidate.Date:d}" : $"Date within {days} day(s): {candidate.Date:d} vs {existing.Date:d}"
                ]
            };
        }

        return Task.FromResult(best);
    }
}
