/*
 * Defines the data passed through staging of bank transactions for import: the incoming rows, the
 * outcome of a staging run, the pairs flagged as possible duplicates, and the user's decision on
 * each pair. A decision points back to its review item through the same external and existing
 * transaction ids.
 */
using MediatR;

namespace RenlaRa.Application.Banking.Commands;

/// <summary>
/// A transaction that has been staged for import, with optional merchant,
/// category and memo details.
/// </summary>
public record StagedTransactionDto(
    string      ExternalTransactionId,
    DateTime    Date,
    decimal     Amount,
    string      PayeeName,
    string?     MerchantName   = null,
    string?     Category       = null,
    bool        IsPending      = false,
    string?     Memo           = null);

/// <summary>
/// Result of <see cref="StagePendingTransactionsCommand"/>.
/// </summary>
public record StagePendingTransactionsResult(
    bool    Success,
    int     StagedCount   = 0,
    int     SkippedCount  = 0,
    int     MatchedCount  = 0,
    int     AutoLinkedCount = 0,
    bool    RequiresUserReview = false,
    IReadOnlyList<DuplicateReviewItem>? ReviewItems = null,
    string? ErrorMessage  = null)
{
    /// <summary>
    /// Sets Success to true with the given counts; RequiresUserReview stays false and ReviewItems
    /// stays null.
    /// </summary>
    public static StagePendingTransactionsResult Ok(int staged, int skipped, int matched, int autoLinked = 0) =>
        new(true, staged, skipped, matched, autoLinked);

    /// <summary>
    /// Still reports Success as true, but leaves StagedCount, MatchedCount and AutoLinkedCount at
    /// 0, so callers must check RequiresUserReview as well as Success.
    /// </summary>
    public static StagePendingTransactionsResult NeedsReview(int skipped, IReadOnlyList<DuplicateReviewItem> reviewItems) =>
        new(true, RequiresUserReview: true, SkippedCount: skipped, ReviewItems: reviewItems);

    /// <summary>
    /// All counts stay 0, and only ErrorMessage carries detail.
    /// </summary>
    public static StagePendingTransactionsResult Failed(string error) =>
        new(false, ErrorMessage: error);
}

/// <summary>
/// Details for one incoming transaction that must be reviewed before import.
/// </summary>
public record DuplicateReviewItem
{
    public required string ExternalTransactionId { get; init; }
    /// <summary>
    /// These dates are DateOnly, whereas StagedTransactionDto.Date is a DateTime.
    /// </summary>
    public required DateOnly IncomingDate { get; init; }
    public required decimal IncomingAmount { get; init; }
    public required string IncomingPayee { get; init; }
    public string? IncomingMemo { get; init; }

    /// <summary>
    /// The stored transaction is identified by a Guid, while the incoming one is identified by its
    /// external string id.
    /// </summary>
    public required Guid ExistingTransactionId { get; init; }
    public required DateOnly ExistingDate { get; init; }
    public required decimal ExistingAmount { get; init; }
    public required string ExistingPayee { get; init; }
    public string? ExistingMemo { get; init; }

    public required int ConfidencePercent { get; init; }
    public required string MatchType { get; init; }
    public required IReadOnlyList<string> MatchReasons { get; init; }
}

/// <summary>
/// User's decision for one review item.
/// </summary>
public record DuplicateReviewDecision(
    string ExternalTransactionId,
    Guid ExistingTransactionId,
    DuplicateAction Action);
