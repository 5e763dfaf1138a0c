using RenlaRa.Application.Common;

namespace RenlaRa.Application.Banking.Commands;

/// <summary>
/// Fetches the transactions of every sync-enabled linked account of one bank connection from its
/// provider and stages them for review.
/// </summary>
/// <param name="ConnectionId">Id of the bank connection to sync.</param>
/// <param name="StartDate">First date to fetch; when null each account continues from its last sync.</param>
/// <param name="EndDate">Last date to keep; when null nothing is cut off.</param>
public record SyncBankTransactionsCommand(
    Guid ConnectionId,
    DateOnly? StartDate = null,
    DateOnly? EndDate = null) : ICommand<SyncBankTransactionsResult>;

/// <summary>
/// Result of syncing one bank connection.
/// </summary>
public record SyncBankTransactionsResult(
    bool Success,
    int NewTransactions = 0,
    int SkippedTransactions = 0,
    string? ErrorMessage = null)
{
    public static SyncBankTransactionsResult Failed(string errorMessage) =>
        new(false, ErrorMessage: errorMessage);
}
