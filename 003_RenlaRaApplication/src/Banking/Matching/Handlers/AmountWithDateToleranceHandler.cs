using Microsoft.Extensions.Logging;

namespace RenlaRa.Application.Banking.Matching.Handlers;

/// <summary>
/// Handler that matches based on exact amount with extended date tolerance.
/// Useful for scheduled transfers that can post days apart.
/// </summary>
public class AmountWithDateToleranceHandler : ITransferMatchHandler
{
    private readonly ILogger<AmountWithDateToleranceHandler> _logger;
    /// <summary>
    /// Together these admit only day gaps of 4 or 5; gaps of 0 to 3 are left to
    /// ExactAmountDateHandler.
    /// </summary>
    private const int MaxToleranceDays = 5;
    private const int MinToleranceDays = 3; // Only match if different by more than 3 days

    public int Priority => 2;
    public string Name => "AmountDateTolerance";

    public AmountWithDateToleranceHandler(ILogger<AmountWithDateToleranceHandler> logger)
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

        // Find inverse-amount candidates within date tolerance
        var matchesWithinTolerance = candidates
            .Where(c =>
            {
                // Must have exact inverse amount
                if (!TransferMatchingPipeline.IsInverseAmount(transactionAmount, c.Amount.Amount))
                    return false;

                // Check date range: must be different by more than MinToleranceDays, but within MaxToleranceDays
                var daysDiff = Math.Abs(c.Date.DayNumber - transactionDate.DayNumber);
                // The pipeline pre-filter also applies MaxDateToleranceDays, so if the context
                // allows fewer than 4 days this handler never finds anything.
                return daysDiff > MinToleranceDays && daysDiff <= MaxToleranceDays;
            })
            .Select(c => new
            {
                Candidate = c,
                DaysDiff = Math.Abs(c.Date.DayNumber - transactionDate.DayNumber)
            })
            .OrderBy(x => x.DaysDiff) // Prefer closer dates
            .ToList();

        if (!matchesWithinTolerance.Any())
            return Task.FromResult<TransferMatchResult?>(null);

        var bestMatch = matchesWithinTolerance.First();

        // Confidence is high for exact amount with date tolerance
        // Slightly lower than exact date match but still good
        var confidence = bestMatch.DaysDiff <= 4 ? 90 : 88;

        _logger.LogDebug(
            "Amount with date tolerance match found: {Amount} within {Days} days",
            Math.Abs(transactionAmount),
            bestMatch.DaysDiff);

        return Task.FromResult<TransferMatchResult?>(new TransferMatchResult
        {
            MatchedTransaction = bestMatch.Candidate,
            Confidence = confidence,
            Method = Name,
            Reason = $"Exact inverse amount ${Math.Abs(transactionAmount):N2} within {bestMatch.DaysDiff} days (delayed posting)"
        });
    }
}
