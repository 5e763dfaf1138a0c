/*
 * Proposes a transfer partner by weighted scoring, as a fallback to stricter handlers. Only
 * candidates with the inverse amount are scored. Each one gets a fixed amount score, plus a
 * date-proximity score and a payee-hint score. Candidates below the context's minimum are dropped.
 * The highest score wins, and its reported confidence is capped.
 */
using Microsoft.Extensions.Logging;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Banking.Matching.Handlers;

public class FuzzyTransferHandler(
    ILogger<FuzzyTransferHandler> logger)
    : ITransferMatchHandler
{
    /// <summary>
    /// The three weights sum to 100, so a score runs from 50 (amount only) to 100.
    /// </summary>
    private const int AmountWeight = 50;
    private const int DateWeight = 30;
    private const int TextWeight = 20;

    public int Priority => 5;

    public string Name => "FuzzyTransfer";

    public Task<TransferMatchResult?> TryMatchAsync(
        Transaction transaction,
        IReadOnlyList<Transaction> candidates,
        TransferMatchingContext context,
        CancellationToken ct = default)
    {
        if (!candidates.Any())
        {
            return Task.FromResult<TransferMatchResult?>(null);
        }

        var transactionAmount = transaction.Amount.Amount;
        var transactionDate = transaction.Date;
        var transactionPayee = (transaction.PayeeDisplayName ?? transaction.PayeeOriginalName ?? string.Empty).ToLowerInvariant();

        // Find best matching candidate using weighted scoring
        var scoredCandidates = candidates
            .Where(c => TransferMatchingPipeline.IsInverseAmount(transactionAmount, c.Amount.Amount))
            .Select(c => new { Candidate = c, Score = CalculateScore(c, transactionDate, transactionPayee, context.MaxDateToleranceDays) })
            .Where(x => x.Score >= context.MinimumConfidence)
            .OrderByDescending(x => x.Score)
            .ToList();

        if (!scoredCandidates.Any())
        {
            return Task.FromResult<TransferMatchResult?>(null);
        }

        // OrderByDescending is stable, so on a tied score the candidate that came first in the
        // input list wins.
        var best = scoredCandidates.First();
        logger.LogDebug("Fuzzy matching found candidate with score {Score}", best.Score);

        return Task.FromResult<TransferMatchResult?>(new TransferMatchResult
        {
            MatchedTransaction = best.Candidate,
            Confidence = Math.Min(80, best.Score), // Cap at 80%
            Method = Name,
            Reason = $"Weighted fuzzy match (score: {best.Score})"
        });
    }

    private int CalculateScore(Transaction candidate, DateOnly transactionDate, string transactionPayee, int maxDateTolerance)
    {
        var score = 0;

        // Amount match: 50 points (always true after the inverse-amount filter)
        score += AmountWeight;

        // Date proximity: 30 points max
        var dateDiff = Math.Abs(candidate.Date.DayNumber - transactionDate.DayNumber);
        // Outside the tolerance, the date adds nothing. Inside it, each day of difference costs 2
        // points. For example, a 3-day gap gives 30 - 6 = 24, and anything 15 or more days apart
        // inside a wide tolerance gives 0.
        if (dateDiff <= maxDateTolerance)
        {
            var dateScore = Math.Max(0, DateWeight - (dateDiff * 2));
            score += dateScore;
        }

        // Payee hints: 20 points if candidate has transfer-like characteristics
        var candidatePayee = (candidate.PayeeDisplayName ?? candidate.PayeeOriginalName ?? string.Empty).ToLowerInvariant();
        // The hints are searched in both payees joined together, so a hint in either side counts,
        // but each hint counts only once.
        var combinedPayee = transactionPayee + " " + candidatePayee;
        var hintMatches = TransferHints.Count(hint => combinedPayee.Contains(hint));
        // Each hint found is worth 5 points, capped at 20. For example, "online bank pay" contains
        // "online", "bank" and "pay", giving 15.
        var textScore = Math.Min(TextWeight, hintMatches * 5);
        score += textScore;

        return score;
    }

    private static readonly string[] TransferHints =
    [
        "pay", "trans", "xfer", "card",
        "acct", "bank", "online", "mobile",
        "bill", "from", "to"
    ];
}
