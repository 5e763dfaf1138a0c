using RenlaRa.Application.Common;

namespace RenlaRa.Application.Investments.Commands.SyncInvestments;

/// <summary>
/// Command to sync investment holdings and transactions from an investment source connection.
/// </summary>
/// <param name="ConnectionId">Id of the investment source connection to sync.</param>
/// <param name="TransactionStartDate">Optional start date filter for transaction sync.</param>
/// <param name="TransactionEndDate">Optional end date filter for transaction sync.</param>
public record SyncInvestmentsCommand(
    Guid ConnectionId,
    DateOnly? TransactionStartDate = null,
    DateOnly? TransactionEndDate = null
) : ICommand<SyncInvestmentsResult>;

/// <summary>
/// Result of the sync investments operation.
/// </summary>
public record SyncInvestmentsResult(
    bool Success,
    int SecuritiesProcessed = 0,
    int HoldingsProcessed = 0,
    int TransactionsAdded = 0,
    int TransactionsSkipped = 0,
    string? ErrorMessage = null
)
{
    /// <summary>
    /// Creates a successful sync result.
    /// </summary>
    public static SyncInvestmentsResult Ok(int securities, int holdings, int transactionsAdded, int transactionsSkipped) =>
        new(true, securities, holdings, transactionsAdded, transactionsSkipped);

    /// <summary>
    /// Creates a failed sync result with an error message.
    /// </summary>
    public static SyncInvestmentsResult Failed(string errorMessage) =>
        new(false, ErrorMessage: errorMessage);
}
