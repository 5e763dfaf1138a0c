namespace RenlaRa.Application.Import.Matching.Handlers;

/// <summary>
/// Last resort: scores every transaction with the same amount (within AmountTolerance) dated
/// within DateToleranceDays by payee similarity (best field pair, 0-1) and date distance:
/// 30 for the amount + 50 x similarity + 20 scaled down to 0 at the edge of the window. The best
/// score at or above MinConfidencePercent wins. Off when EnableFuzzyPayeeMatching is false.
/// </summary>
public class FuzzyCompositeMatchingHandler : ITransactionMatchingHandler
{
    public string Name => "FuzzyComposite";

    public int Priority => 7;

    public Task<TransactionMatchResult?> TryMatchAsync(
        MatchCandidate candidate,
        IReadOnlyList<ExistingTransaction> existingTransactions,
        MatchingOptions options,
        CancellationToken ct = default)
    {
        if (!options.EnableFuzzyPayeeMatching)
        {
            return Task.FromResult<TransactionMatchResult?>(null);
        }

        TransactionMatchResult? best = null;
        var window = Math.Max(options.DateToleranceDays, 1);

        foreach (var existing in existingTransactions)
        {
            ct.ThrowIfCancellationRequested();

            if (Math.Abs(existing.Amount - candidate.Amount) > options.AmountTolerance)
            {
                continue;
            }

            var days = Math.Abs(candidate.Date.DayNumber - existing.Date.DayNumber);
            if (days > options.DateToleranceDays)
            {
                continue;
            }

            var (similarity, field) = PayeeSimilarityHelper.GetBestPayeeSimilarity(candidate, existing);
            var confidence = (int)Math.Round(30 + 50 * similarity + 20.0 * (window - Math.Min(days, window)) / window);
            if (confidence < options.MinConfidencePercent || confidence <= (best?.ConfidencePercent ?? 0))
            {
                continue;
            }

            best = new TransactionMatchResult
            {
                MatchedTransactionId = existing.Id,
                ConfidencePercent = confidence,
                MatchType = "FuzzyComposite",
                HandlerName = Name,
                MatchReasons =
                [
                    $"Same amount: {candidate.Amount:C}",
                    $"Payee similarity {similarity:P0} ({field})",
                    days == 0 ? $"Same date: {candidate.Date:d}" : $"Date within {days} day(s): {candidate.Date:d} vs {existing.Date:d}"
                ]
            };
        }

        return Task.FromResult(best);
    }
}
