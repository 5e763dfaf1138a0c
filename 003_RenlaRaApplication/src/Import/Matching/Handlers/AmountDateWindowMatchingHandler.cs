namespace RenlaRa.Application.Import.Matching.Handlers;

/// <summary>
/// Matches on amount (within AmountTolerance) and date (within DateToleranceDays) alone, but only
/// when exactly one existing transaction fits: two or more of the same amount in the window are
/// left to the payee-based handlers. Confidence is 85 on the same day, 2 less per day apart.
/// </summary>
public class AmountDateWindowMatchingHandler : ITransactionMatchingHandler
{
    public string Name => "AmountDateWindow";

    public int Priority => 4;

    public Task<TransactionMatchResult?> TryMatchAsync(
        MatchCandidate candidate,
        IReadOnlyList<ExistingTransaction> existingTransactions,
        MatchingOptions options,
        CancellationToken ct = default)
    {
        var inWindow = existingTransactions
            .Where(e => Math.Abs(e.Amount - candidate.Amount) <= options.AmountTolerance &&
                        Math.Abs(candidate.Date.DayNumber - e.Date.DayNumber) <= options.DateToleranceDays)
            .Take(2)
            .ToList();
        if (inWindow.Count != 1)
        {
            return Task.FromResult<TransactionMatchResult?>(null);
        }

        var existing = inWindow[0];
        var days = Math.Abs(candidate.Date.DayNumber - existing.Date.DayNumber);
        var confidence = 85 - 2 * days;
        if (confidence < options.MinConfidencePercent)
        {
            return Task.FromResult<TransactionMatchResult?>(null);
        }

        return Task.FromResult<TransactionMatchResult?>(new TransactionMatchResult
        {
            MatchedTransactionId = existing.Id,
            ConfidencePercent = confidence,
            MatchType = "AmountDateWindow",
            HandlerName = Name,
            MatchReasons =
            [
                $"Only transaction of {candidate.Amount:C} within {options.DateToleranceDays} days",
                days == 0 ? $"Same date: {candidate.Date:d}" : $"Date within {days} day(s): {candidate.Date:d} vs {existing.Date:d}"
            ]
        });
    }
}
