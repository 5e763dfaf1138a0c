namespace RenlaRa.Application.Banking.DTOs;

/// <summary>
///     Counts of PendingTransactions per Status.
/// </summary>
public record PendingTransactionCountsDto(
    int ForReview,
    int Matched,
    int Excluded);
