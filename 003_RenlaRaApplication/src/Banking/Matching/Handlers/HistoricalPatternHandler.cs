/*
 * Matches a transaction to its transfer counterpart using confirmed payee-to-account patterns
 * stored for the outgoing account. The payee is normalized and looked up in the pattern
 * repository. Patterns are then tried tier by tier, from the highest confirmation count down.
 * Within a tier, each pattern searches the candidates in its destination account. A tier whose
 * hits point at more than one account yields no match, while a tier with no hits falls through to
 * the next lower tier.
 */
using Microsoft.Extensions.Logging;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Banking.Matching.Handlers;

public class HistoricalPatternHandler(
    ITransferPatternRepository patternRepository,
    ILogger<HistoricalPatternHandler> logger)
    : ITransferMatchHandler
{
    public int Priority => 0;

    public string Name => "HistoricalPattern";

    public async Task<TransferMatchResult?> TryMatchAsync(
        Transaction transaction,
        IReadOnlyList<Transaction> candidates,
        TransferMatchingContext context,
        CancellationToken ct = default)
    {
        // Display name is preferred over the original name. A payee that normalizes to blank
        // returns before any repository call.
        var normalizedPayee = TransferPattern.NormalizePayee(transaction.PayeeDisplayName ?? transaction.PayeeOriginalName ?? string.Empty);
        if (string.IsNullOrWhiteSpace(normalizedPayee))
        {
            return null;
        }

        // Look up confirmed patterns for this payee from this account
        var patterns = await patternRepository.FindMatchingPatternsAsync(
            transaction.AccountId,
            normalizedPayee,
            ct);

        if (!patterns.Any())
        {
            logger.LogDebug("No historical patterns found for payee '{Payee}' from account {AccountId}", normalizedPayee, transaction.AccountId);
            return null;
        }

        // Try patterns in order of confidence tier (strongest first). A tied tier
        // pointing at multiple destination accounts is genuine ambiguity, so no
        // match is returned and the user can decide.
        foreach (var tierGroup in patterns.GroupBy(p => p.ConfirmationCount).OrderByDescending(g => g.Key))
        {
            // Each pattern in the tier takes its first qualifying candidate in input order.
            // Qualifying means the pattern's incoming account, the inverse amount, and a signed
            // day offset (candidate minus transaction) accepted by the pattern's tolerance check.
            var tied = tierGroup.ToList();
            var resolved = new List<(TransferPattern Pattern, Transaction Match)>();
            foreach (var pattern in tied)
            {
                // Look for a matching transaction in this pattern's incoming account.
                var matchingTransaction = candidates.FirstOrDefault(c =>
                    c.AccountId == pattern.IncomingAccountId &&
                    TransferMatchingPipeline.IsInverseAmount(transaction.Amount.Amount, c.Amount.Amount) &&
                    pattern.IsWithinDateTolerance(c.Date.DayNumber - transaction.Date.DayNumber, 2));

                if (matchingTransaction != null)
                {
                    resolved.Add((pattern, matchingTransaction));
                }
            }

            if (resolved.Count == 0)
            {
                continue;
            }

            // Several tied patterns that resolve to the same destination account are not
            // ambiguous. In that case the first resolved pair is used.
            var destinationCount = resolved.Select(m => m.Pattern.IncomingAccountId).Distinct().Count();
            if (destinationCount > 1)
            {
                logger.LogInformation(
                    "Ambiguous historical patterns for payee '{Payee}': {Count} confirmed patterns tied at {Tier} confirmation(s) point at different accounts. Skipping auto-match so the user can disambiguate.",
                    normalizedPayee,
                    resolved.Count,
                    tierGroup.Key);
                // Returning here stops the search entirely, so a lower tier is never consulted
                // once a higher tier is ambiguous.
                return null;
            }

            var (matchedPattern, matchedTransaction) = resolved[0];
            const int baseConfidence = 95;
            var tierBonus = matchedPattern.ConfidenceBonus;
            var stalenessPenalty = matchedPattern.IsStale ? -10 : 0;
            // Confidence is 95 plus the pattern's bonus, minus 10 if it is stale, clamped to
            // 60..100. For example, with a bonus of 3 on a stale pattern, 95 + 3 - 10 = 88.
            var confidence = Math.Clamp(baseConfidence + tierBonus + stalenessPenalty, 60, 100);

            logger.LogDebug("Historical pattern matched: '{Payee}' -> Account {IncomingAccountId} (confirmed {Count}x)", normalizedPayee, matchedPattern.IncomingAccountId, matchedPattern.ConfirmationCount);

            return new TransferMatchResult
            {
                MatchedTransaction = matchedTransaction,
                Confidence = confidence,
                Method = Name,
                Reason = $"Matches confirmed pattern ({matchedPattern.ConfirmationCount}x): " +
                         $"'{matchedPattern.OutgoingPayeePattern}' typically transfers to this account"
            };
        }

        return null;
    }
}
