namespace RenlaRa.Desktop.Services.Reconciliation;

/// <summary>
/// Result of an attempt to automatically balance a reconciliation difference.
/// </summary>
public record AutoBalanceResult
{
    /// <summary>
    /// Whether the balance was achieved.
    /// </summary>
    public bool IsBalanced { get; init; }

    /// <summary>
    /// Transaction IDs that should be deselected to resolve the difference.
    /// </summary>
    public HashSet<Guid> TransactionIdsToDeselect { get; init; } = new();

    /// <summary>
    /// Description of the strategy used.
    /// </summary>
    public string Strategy { get; init; } = "";
}
