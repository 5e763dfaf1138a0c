/*
 * Immutable record holding one matching outcome: the matched transaction's id, a confidence
 * percentage, match type, handler name and reasons.
 */
using System;
using System.Collections.Generic;

namespace RenlaRa.Application.Import.Matching;

public record TransactionMatchResult
{
    public required Guid MatchedTransactionId { get; init; }
    public required int ConfidencePercent { get; init; }
    public required string MatchType { get; init; }
    public required string HandlerName { get; init; }
    /// <summary>
    /// Defaults to an empty list, so callers can enumerate it without a null check when no reasons
    /// are set.
    /// </summary>
    public IReadOnlyList<string> MatchReasons { get; init; } = [];
}
