using Microsoft.Extensions.Logging;

namespace RenlaRa.Application.Banking.Matching.Handlers;

/// <summary>
/// Highest priority handler for exact same-day matches with identical inverse amounts.
/// This is the most common case for internal transfers.
/// </summary>
public class ExactAmountDateHandler : ITransferMatchHandler
{
    private readonly ILogger<ExactAmountDateHandler> _logger;
    
    public int Priority => 1;
    public string Name => "ExactAmountDate";

    public ExactAmountDateHandler(ILogger<ExactAmountDateHandler> logger)
    {
        _logger = logger;
    }

    public Task<TransferMatchResult?> TryMatchAsync(
        Domain.Transactions.Transaction transaction,
        IReadOnlyList<Domain.Transactions.Transaction> candidates,
        TransferMatchingContext context,
        CancellationToken ct = default)
    {
        var transactionAmount = transaction.Amount.Amount;
        var transactionDate = transaction.Date;

        // Find exact inverse amount match with any date within tolerance
        var exactMatchesWithinTolerance = candidates
            .Where(c => 
            {
                // Must have exact inverse amount
                if (!TransferMatchingPipeline.IsInverseAmount(transactionAmount, c.Amount.Amount))
                    return false;
                
                // Check date range: same day or within max tolerance
                var daysDiff = Math.Abs(c.Date.DayNumber - transactionDate.DayNumber);
                // Fixed at 3 days regardless of context; a context tolerance below 3 narrows this
                // further through the pre-filter.
                return daysDiff <= 3;
            })
            .Select(c => new
            {
                Candidate = c,
                DaysDiff = Math.Abs(c.Date.DayNumber - transactionDate.DayNumber)
            })
            .OrderBy(x => x.DaysDiff) // Prefer closer dates
            .ToList();

        // Returning null lets the pipeline fall through to the wider-window and relationship
        // handlers.
        if (!exactMatchesWithinTolerance.Any())
            return Task.FromResult<TransferMatchResult?>(null);

        // The list is ordered by day gap, so the first entry is the closest date; ties keep the
        // candidate order.
        var bestMatch = exactMatchesWithinTolerance.First();

        // Confidence decreases slightly with larger date differences
        var confidence = bestMatch.DaysDiff switch
        {
            0 => 100,      // Exact same day
            1 => 98,       // 1 day apart
            2 => 95,       // 2 days apart
            _ => 93        // 3 days apart
        };

        _logger.LogDebug(
            "Exact amount match found: {Amount} within {Days} day(s)",
            Math.Abs(transactionAmount),
            bestMatch.DaysDiff);

        return Task.FromResult<TransferMatchResult?>(new TransferMatchResult
        {
            MatchedTransaction = bestMatch.Candidate,
            Confidence = confidence,
            Method = Name,
            Reason = bestMatch.DaysDiff == 0 
                ? $"Exact inverse amount ${Math.Abs(transactionAmount):N2} on same day"
                : $"Exact inverse amount ${Math.Abs(transactionAmount):N2} within {bestMatch.DaysDiff} day(s)"
        });
    }
}
