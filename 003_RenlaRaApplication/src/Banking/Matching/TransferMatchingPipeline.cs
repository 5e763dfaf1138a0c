/*
 * Finds, for one transaction, the other-account transaction most likely to be the opposite side of
 * a transfer, and pairs up whole lists. FindMatchAsync narrows candidates to other accounts with
 * an inverse amount inside the context's date window, then asks handlers in ascending Priority
 * order and returns the first result whose Confidence reaches context.MinimumConfidence.
 * FindMatchesBatchAsync calls it per transaction while withholding candidates already claimed.
 * IsInverseAmount is the amount test the handlers share.
 */
using Microsoft.Extensions.Logging;

using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Banking.Matching;

/// <summary>
/// Chain of Responsibility pattern for transfer matching.
/// Handlers are executed in priority order until one finds a match meeting the confidence threshold.
/// </summary>
public class TransferMatchingPipeline : ITransferMatchingPipeline
{
    private readonly IEnumerable<ITransferMatchHandler> _handlers;
    private readonly ILogger<TransferMatchingPipeline> _logger;

    public TransferMatchingPipeline(
        IEnumerable<ITransferMatchHandler> handlers,
        ILogger<TransferMatchingPipeline> logger)
    {
        // Sorted once here; equal priorities keep registration order because OrderBy is stable.
        _handlers = handlers.OrderBy(h => h.Priority).ToList();
        _logger = logger;
    }

    public async Task<TransferMatchResult?> FindMatchAsync(
        Domain.Transactions.Transaction transaction,
        IReadOnlyList<Domain.Transactions.Transaction> candidateTransactions,
        TransferMatchingContext? context = null,
        CancellationToken ct = default)
    {
        // A null context falls back to a new TransferMatchingContext, whose defaults then set the
        // date window and the confidence threshold.
        context ??= new TransferMatchingContext();

        // Quick pre-filter: remove candidates that are obviously not matches
        var filteredCandidates = FilterCandidates(transaction, candidateTransactions, context);

        if (filteredCandidates.Count == 0)
        {
            _logger.LogDebug(
                "No candidates found for transaction {TransactionId}",
                transaction.Id);
            
            return null;
        }

        _logger.LogDebug(
            "Finding transfer match for {TransactionId}: {Amount} on {Date}, {CandidateCount} candidates",
            transaction.Id,
            transaction.Amount,
            transaction.Date,
            filteredCandidates.Count);

        // Execute handlers in priority order
        foreach (var handler in _handlers)
        {
            try
            {
                // Handlers see only the filtered list, so their own date windows apply inside
                // context.MaxDateToleranceDays; with a window of 3, a handler that wants 4 to 5
                // days apart finds nothing.
                var result = await handler.TryMatchAsync(transaction, filteredCandidates, context, ct);

                // A result under the threshold doesn't stop the loop; the next handler still gets
                // a chance.
                if (result != null && result.Confidence >= context.MinimumConfidence)
                {
                    _logger.LogDebug(
                        "Handler {Handler} found match: {MatchId} with {Confidence}% confidence",
                        handler.Name,
                        result.MatchedTransaction.Id,
                        result.Confidence);

                    return result;
                }
            }
            catch (Exception ex)
            {
                // Every exception, cancellation included, is logged as a warning and the next
                // handler is tried, so one failing handler never fails the whole match.
                _logger.LogWarning(
                    ex,
                    "Handler {Handler} failed for transaction {TransactionId}",
                    handler.Name,
                    transaction.Id);
            }
        }

        _logger.LogDebug(
            "No match found for transaction {TransactionId}",
            transaction.Id);

        return null;
    }

    /// <summary>
    /// Greedy and order-dependent: each transaction, in list order, takes its best match, and that
    /// candidate is withheld from every later one. Example: two -100 transactions and one +100
    /// candidate; the first gets it, the second gets null. Results keep input order, with a null
    /// Match for unmatched ones.
    /// </summary>
    public async Task<IReadOnlyList<(Domain.Transactions.Transaction Source, TransferMatchResult? Match)>> FindMatchesBatchAsync(
        IReadOnlyList<Domain.Transactions.Transaction> transactions,
        IReadOnlyList<Domain.Transactions.Transaction> allCandidates,
        TransferMatchingContext? context = null,
        CancellationToken ct = default)
    {
        context ??= new TransferMatchingContext();

        var results = new List<(Domain.Transactions.Transaction, TransferMatchResult?)>();
        var matchedTransactionIds = new HashSet<Guid>();

        foreach (var transaction in transactions)
        {
            // Cancellation is checked between transactions as well as passed down.
            ct.ThrowIfCancellationRequested();

            // Filter out already-matched candidates
            var availableCandidates = allCandidates
                .Where(c => !matchedTransactionIds.Contains(c.Id.Value))
                .ToList();

            var match = await FindMatchAsync(transaction, availableCandidates, context, ct);

            if (match != null)
            {
                // Only the matched candidate is recorded; the source transaction stays available
                // as a candidate for later ones.
                matchedTransactionIds.Add(match.MatchedTransaction.Id.Value);
            }

            results.Add((transaction, match));
        }

        return results;
    }

    /// <summary>
    /// Applied before any handler: drops same-account candidates, non-inverse amounts and those
    /// more than MaxDateToleranceDays away in either direction.
    /// </summary>
    private IReadOnlyList<Domain.Transactions.Transaction> FilterCandidates(
        Domain.Transactions.Transaction transaction,
        IReadOnlyList<Domain.Transactions.Transaction> candidates,
        TransferMatchingContext context)
    {
        var transactionAmount = transaction.Amount.Amount;
        var transactionDate = transaction.Date;

        // Debug specific transaction
        if (Math.Abs(Math.Abs(transactionAmount) - 563.64m) <= 1.0m)
        {
            _logger.LogDebug(
                "FilterCandidates DEBUG: Source txn {Amount} on {Date}, checking {Count} candidates",
                transactionAmount,
                transactionDate,
                candidates.Count);
            
            var inAccountAndDate = candidates
                .Where(c => c.AccountId != transaction.AccountId)
                .Where(c => Math.Abs(c.Date.DayNumber - transactionDate.DayNumber) <= context.MaxDateToleranceDays)
                .ToList();
            
            _logger.LogDebug(
                "  After account/date filter: {Count} candidates",
                inAccountAndDate.Count);
            
            foreach (var c in inAccountAndDate.Where(c => Math.Abs(Math.Abs(c.Amount.Amount) - 563.64m) <= 1.0m))
            {
                var isInverse = IsInverseAmount(transactionAmount, c.Amount.Amount);
                _logger.LogDebug(
                    "  Candidate: {Amount} on {Date}, IsInverse={IsInverse} (sum={Sum})",
                    c.Amount.Amount,
                    c.Date,
                    isInverse,
                    transactionAmount + c.Amount.Amount);
            }
        }

        return candidates
            // Exclude same account
            .Where(c => c.AccountId != transaction.AccountId)
            // Must be opposite sign
            .Where(c => IsInverseAmount(transactionAmount, c.Amount.Amount))
            // Must be within max date tolerance
            .Where(c => Math.Abs(c.Date.DayNumber - transactionDate.DayNumber) <= context.MaxDateToleranceDays)
            .ToList();
    }

    /// <summary>
    /// Sums rather than compares signs, so -100.00 and 100.01 sum to 0.01 and pass at the default
    /// tolerance, while -100.00 and 100.02 fail. Two zeros also pass, as do tiny same-sign amounts
    /// such as 0.004 and 0.005.
    /// </summary>
    public static bool IsInverseAmount(decimal amount1, decimal amount2, decimal tolerance = 0.01m)
    {
        return Math.Abs(amount1 + amount2) <= tolerance;
    }
}
