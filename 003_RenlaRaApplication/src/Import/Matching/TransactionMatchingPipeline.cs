using Microsoft.Extensions.Logging;

namespace RenlaRa.Application.Import.Matching;

/// <summary>
/// Orchestrates multiple matching handlers using Chain of Responsibility pattern.
/// Handlers are executed in priority order until one finds a match.
/// </summary>
public class TransactionMatchingPipeline : ITransactionMatchingPipeline
{
    private readonly IEnumerable<ITransactionMatchingHandler> _handlers;
    private readonly ILogger<TransactionMatchingPipeline>? _logger;

    public TransactionMatchingPipeline(
        IEnumerable<ITransactionMatchingHandler> handlers,
        ILogger<TransactionMatchingPipeline>? logger = null)
    {
        // Sort handlers by priority (lowest first)
        _handlers = handlers.OrderBy(h => h.Priority).ToList();
        _logger = logger;
    }

    /// <summary>
    /// Finds a single match by trying each handler in priority order.
    /// </summary>
    public async Task<TransactionMatchResult?> FindMatchAsync(
        MatchCandidate candidate,
        IReadOnlyList<ExistingTransaction> existingTransactions,
        MatchingOptions? options = null,
        CancellationToken ct = default)
    {
        options ??= MatchingOptions.Default;

        foreach (var handler in _handlers)
        {
            ct.ThrowIfCancellationRequested();

            // A throwing handler is logged and skipped, so the next handler still gets a chance.
            try
            {
                var result = await handler.TryMatchAsync(candidate, existingTransactions, options, ct);
                if (result is not null)
                {
                    // A match rejected here moves on to the next handler instead of ending the
                    // search.
                    if (IsDistinctExtIdRecurringCharge(candidate, existingTransactions, result, options))
                    {
                        _logger?.LogInformation(
                            "[MatchingPipeline] Handler '{Handler}' match for '{CandidateId}' dropped: "
                            + "both sides have distinct ExternalTransactionIds >{Threshold} days apart — "
                            + "recurring charge, not a duplicate",
                            handler.Name, candidate.CandidateId, options.DistinctExtIdsRecurringDayThreshold);
                        continue;
                    }

                    _logger?.LogDebug(
                        "[MatchingPipeline] Handler '{Handler}' found match for candidate '{CandidateId}': " +
                        "Transaction {TransactionId} at {Confidence}% confidence ({MatchType})",
                        handler.Name,
                        candidate.CandidateId,
                        result.MatchedTransactionId,
                        result.ConfidencePercent,
                        result.MatchType);
                    return result;
                }
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex,
                    "[MatchingPipeline] Handler '{Handler}' threw exception for candidate '{CandidateId}'",
                    handler.Name,
                    candidate.CandidateId);
            }
        }

        _logger?.LogDebug(
            "[MatchingPipeline] No match found for candidate '{CandidateId}' ({Date}, {Amount:C})",
            candidate.CandidateId,
            candidate.Date,
            candidate.Amount);

        return null;
    }

    /// <summary>
    /// Defense-in-depth: when both sides carry a non-empty ExternalTransactionId and the IDs are
    /// distinct, the transactions are different recurring charges (e.g., monthly membership dues)
    /// even when payee, amount, and date window all match. Only applies to candidates with a
    /// populated ExternalTransactionId, so bank imports without IDs are unaffected.
    /// </summary>
    private static bool IsDistinctExtIdRecurringCharge(
        MatchCandidate candidate,
        IReadOnlyList<ExistingTransaction> existingTransactions,
        TransactionMatchResult result,
        MatchingOptions options)
    {
        // The check applies only when both sides carry an ExternalTransactionId and they differ.
        if (string.IsNullOrEmpty(candidate.ExternalTransactionId))
        {
            return false;
        }

        var matched = existingTransactions.FirstOrDefault(e => e.Id == result.MatchedTransactionId);
        if (matched is null || string.IsNullOrEmpty(matched.ExternalTransactionId))
        {
            return false;
        }

        if (string.Equals(matched.ExternalTransactionId, candidate.ExternalTransactionId, StringComparison.Ordinal))
        {
            return false;
        }

        // Rejected only when the dates are more than the threshold apart, e.g. 30 days apart with
        // a threshold of 25.
        return Math.Abs(candidate.Date.DayNumber - matched.Date.DayNumber) > options.DistinctExtIdsRecurringDayThreshold;
    }

    /// <summary>
    /// Finds matches for multiple candidates with no double-match:
    /// 1. Collect all potential matches for all candidates
    /// 2. Sort by confidence (highest first), then by handler priority
    /// 3. Greedily assign matches, blocking already-matched transactions
    /// 4. Re-match conflicted candidates against remaining transactions
    /// </summary>
    public async Task<IReadOnlyDictionary<string, TransactionMatchResult>> FindMatchesAsync(
        IReadOnlyList<MatchCandidate> candidates,
        IReadOnlyList<ExistingTransaction> existingTransactions,
        MatchingOptions? options = null,
        CancellationToken ct = default)
    {
        options ??= MatchingOptions.Default;
        var allPotentialMatches = new List<(string CandidateId, TransactionMatchResult Match)>();

        // Step 1: Collect all potential matches for all candidates
        foreach (var candidate in candidates)
        {
            ct.ThrowIfCancellationRequested();

            // Each candidate is matched against all transactions independently, so two candidates
            // may claim the same one here.
            var result = await FindMatchAsync(candidate, existingTransactions, options, ct);
            if (result is not null)
            {
                allPotentialMatches.Add((candidate.CandidateId, result));
            }
        }

        var results = new Dictionary<string, TransactionMatchResult>();
        var usedTransactionIds = new HashSet<Guid>();
        var assignedCandidateIds = new HashSet<string>();

        // Step 2 & 3: Sort by confidence + handler priority, then greedily assign
        var sortedMatches = allPotentialMatches
            .OrderByDescending(m => m.Match.ConfidencePercent)
            .ThenBy(m => m.Match.HandlerName switch
            {
                "ImportId" => 0,
                "ExactFingerprint" => 1,
                _ => 2
            })
            .ToList();

        foreach (var (candidateId, match) in sortedMatches)
        {
            ct.ThrowIfCancellationRequested();

            // Skip if either the candidate or transaction is already assigned
            if (assignedCandidateIds.Contains(candidateId) || usedTransactionIds.Contains(match.MatchedTransactionId))
            {
                continue;
            }

            // Assign this match
            results[candidateId] = match;
            usedTransactionIds.Add(match.MatchedTransactionId);
            assignedCandidateIds.Add(candidateId);
        }

        // Step 4: Re-match conflicted candidates against remaining transactions
        var conflictedCandidates = allPotentialMatches
            .Where(m => !assignedCandidateIds.Contains(m.CandidateId))
            .Select(m => m.CandidateId)
            .Distinct()
            .ToList();

        if (conflictedCandidates.Count > 0)
        {
            _logger?.LogDebug(
                "[MatchingPipeline] Re-matching {Count} candidates that lost conflict resolution",
                conflictedCandidates.Count);

            // Build a lookup for quick candidate access
            var candidateLookup = candidates.ToDictionary(c => c.CandidateId);

            foreach (var candidateId in conflictedCandidates)
            {
                ct.ThrowIfCancellationRequested();

                if (!candidateLookup.TryGetValue(candidateId, out var candidate))
                {
                    continue;
                }

                // Get available transactions (those not yet used)
                var availableTransactions = existingTransactions
                    .Where(t => !usedTransactionIds.Contains(t.Id))
                    .ToList();

                var alternativeMatch = await FindMatchAsync(candidate, availableTransactions, options, ct);
                if (alternativeMatch is not null)
                {
                    results[candidateId] = alternativeMatch;
                    usedTransactionIds.Add(alternativeMatch.MatchedTransactionId);
                    assignedCandidateIds.Add(candidateId);
                }
            }
        }

        _logger?.LogInformation(
            "[MatchingPipeline] Batch matching complete: {Matched}/{Total} candidates matched ({Conflicts} conflict re-matches attempted)",
            results.Count,
            candidates.Count,
            conflictedCandidates.Count);

        return results;
    }
}
