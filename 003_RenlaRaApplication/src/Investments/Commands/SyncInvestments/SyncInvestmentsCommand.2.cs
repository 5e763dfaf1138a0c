using MediatR;

namespace RenlaRa.Application.Investments.Commands.SyncInvestments;

/// <summary>
/// Command to sync investment data for a bank connection.
/// </summary>
public record SyncInvestmentsCommand : IRequest<SyncInvestmentsResult>
{
    /// <summary>
    /// The bank connection ID to sync.
    /// </summary>
    public required Guid ConnectionId { get; init; }

    /// <summary>
    /// Start date for transaction history. Defaults to 30 days ago.
    /// </summary>
    public DateOnly? TransactionStartDate { get; init; }

    /// <summary>
    /// End date for transaction history. Defaults to today.
    /// </summary>
    public DateOnly? TransactionEndDate { get; init; }
}

/// <summary>
/// Result of the investment sync operation.
/// </summary>
public record SyncInvestmentsResult
{
    /// <summary>
    /// False only from Failed; then ErrorMessage is set and every count stays zero.
    /// </summary>
    public bool Success { get; init; }
    public string? ErrorMessage { get; init; }
    public int SecuritiesProcessed { get; init; }
    public int HoldingsProcessed { get; init; }
    public int TransactionsAdded { get; init; }
    public int TransactionsSkipped { get; init; }

    /// <summary>
    /// Counts are reported as computed; an empty sync from the provider yields all zeros with
    /// Success true.
    /// </summary>
    public static SyncInvestmentsResult Ok(int securities, int holdings, int added, int skipped)
        => new()
        {
            Success = true,
            SecuritiesProcessed = securities,
            HoldingsProcessed = holdings,
            TransactionsAdded = added,
            TransactionsSkipped = skipped
        };

    /// <summary>
    /// The message goes straight back to the caller and may embed an exception message.
    /// </summary>
    public static SyncInvestmentsResult Failed(string error)
        => new() { Success = false, ErrorMessage = error };
}
