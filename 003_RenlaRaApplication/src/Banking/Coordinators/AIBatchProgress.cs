namespace RenlaRa.Application.Banking.Coordinators;

/// <summary>
/// Progress information for batch categorization.
/// </summary>
public record AIBatchProgress
{
    /// <summary>
    /// Current transaction being processed.
    /// </summary>
    public int Current { get; init; }

    /// <summary>
    /// Total number of transactions to process.
    /// </summary>
    public int Total { get; init; }

    /// <summary>
    /// Current payee being processed.
    /// </summary>
    public string CurrentPayee { get; init; } = string.Empty;

    /// <summary>
    /// Current progress message.
    /// </summary>
    public string Message { get; init; } = string.Empty;

    /// <summary>
    /// Transactions categorized so far.
    /// </summary>
    public int CategorizedSoFar { get; init; }
}
