namespace RenlaRa.Application.Import.QboMigration.DTOs;

/// <summary>
/// Information about a QBO payee extracted from transaction history.
/// </summary>
public record QboPayeeInfo
{
    /// <summary>
    /// Gets the payee name as it appears in QBO transactions.
    /// </summary>
    public required string PayeeName { get; init; }

    /// <summary>
    /// Gets the number of transactions associated with this payee.
    /// </summary>
    public int TransactionCount { get; init; }

    /// <summary>
    /// Gets the total amount of transactions with this payee.
    /// </summary>
    public decimal TotalAmount { get; init; }

    /// <summary>
    /// Gets the most common category used for this payee (for pattern learning).
    /// </summary>
    public string? MostCommonCategory { get; init; }

    /// <summary>
    /// Gets the consistency percentage of category usage for this payee (0-100).
    /// </summary>
    public double CategoryConsistencyPercent { get; init; }
}
