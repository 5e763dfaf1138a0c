using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Banking.Matching;

/// <summary>
/// Represents a potential transfer match result from a handler.
/// </summary>
public record TransferMatchResult
{
    /// <summary>
    /// The transaction that was matched.
    /// </summary>
    public required Transaction MatchedTransaction { get; init; }

    /// <summary>
    /// Match confidence (0-100).
    /// </summary>
    public required int Confidence { get; init; }

    /// <summary>
    /// The matching method used.
    /// </summary>
    public required string Method { get; init; }

    /// <summary>
    /// Human-readable reason for the match.
    /// </summary>
    public required string Reason { get; init; }

    /// <summary>
    /// Whether this match is high confidence (suitable for auto-confirmation).
    /// </summary>
    public bool IsHighConfidence => Confidence >= 90;

    /// <summary>
    /// Whether this match should be auto-confirmed based on policy.
    /// </summary>
    public bool ShouldAutoConfirm => Confidence >= 90;
}

/// <summary>
/// Context for a transfer matching operation.
/// </summary>
public record TransferMatchingContext
{
    /// <summary>
    /// Minimum confidence threshold for candidates.
    /// </summary>
    public int MinimumConfidence { get; init; } = 90;

    /// <summary>
    /// Maximum days between outgoing and incoming transactions.
    /// </summary>
    public int MaxDateToleranceDays { get; init; } = 5;

    /// <summary>
    /// Whether to include previously rejected match candidates.
    /// </summary>
    public bool IncludeRejectedMatches { get; init; } = false;
}
