namespace RenlaRa.Application.Banking.DTOs;

/// <summary>
/// Represents a potential transfer match suggestion for a single unlinked transaction.
/// </summary>
public record TransferMatchSuggestionDto
{
    /// <summary>
    /// Identifies the unlinked transaction itself; the match, if any, lives in SuggestedMatch on
    /// another account.
    /// </summary>
    public required Guid TransactionId { get; init; }
    public required Guid AccountId { get; init; }
    public required string AccountName { get; init; }
    public required DateOnly Date { get; init; }
    public required decimal Amount { get; init; }
    public required string PayeeName { get; init; }
    /// <summary>
    /// Null when no candidate was found; Confidence, MatchMethod and MatchReason are nullable
    /// alongside it and are left unset in that case.
    /// </summary>
    public TransferMatchCandidateDto? SuggestedMatch { get; init; }
    public int? Confidence { get; init; }
    public string? MatchMethod { get; init; }
    public string? MatchReason { get; init; }
}

/// <summary>
/// Represents a candidate matching transaction on another account.
/// </summary>
public record TransferMatchCandidateDto
{
    public required Guid TransactionId { get; init; }
    public required Guid AccountId { get; init; }
    public required string AccountName { get; init; }
    public required DateOnly Date { get; init; }
    public required decimal Amount { get; init; }
    public required string PayeeName { get; init; }
    /// <summary>
    /// Not marked required, so it defaults to false when the producer does not set it.
    /// </summary>
    public bool IsReconciled { get; init; }
}

/// <summary>
/// Represents an existing transfer link between two transactions.
/// </summary>
public record TransferLinkDto
{
    public required Guid Id { get; init; }
    /// <summary>
    /// The link always pairs exactly one outgoing and one incoming transaction, and both must be
    /// supplied.
    /// </summary>
    public required TransferTransactionDto OutgoingTransaction { get; init; }
    public required TransferTransactionDto IncomingTransaction { get; init; }
    /// <summary>
    /// A single amount for the link, separate from the Amount on each side.
    /// </summary>
    public required decimal Amount { get; init; }
    public required int Confidence { get; init; }
    public required string MatchMethod { get; init; }
    public required bool IsConfirmed { get; init; }
    public required DateTime CreatedAt { get; init; }
}

/// <summary>
/// Minimal transaction info for transfer link display.
/// </summary>
public record TransferTransactionDto
{
    public required Guid Id { get; init; }
    public required Guid AccountId { get; init; }
    public required string AccountName { get; init; }
    public required DateOnly Date { get; init; }
    public required decimal Amount { get; init; }
    public required string PayeeName { get; init; }
}
