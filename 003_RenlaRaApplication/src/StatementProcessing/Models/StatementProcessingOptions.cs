namespace RenlaRa.Application.StatementProcessing.Models;

/// <summary>
/// Configuration options for bank statement processing pipeline.
/// </summary>
public record StatementProcessingOptions
{
    /// <summary>
    /// Whether to validate transaction balance calculations.
    /// </summary>
    public bool ValidateBalance { get; init; } = true;

    /// <summary>
    /// Whether to flip transaction signs during extraction.
    /// </summary>
    public bool FlipSigns { get; init; } = false;

    /// <summary>
    /// Maximum number of transactions to extract.
    /// </summary>
    public int MaxTransactions { get; init; } = 100000;

    /// <summary>
    /// Whether to prefer cloud AI over local inference.
    /// </summary>
    public bool PreferCloudAI { get; init; } = true;

    /// <summary>
    /// Account ID to register transactions against.
    /// If null, a new account will be created.
    /// </summary>
    public Guid? AccountId { get; init; }

    /// <summary>
    /// Factory method for default options.
    /// </summary>
    public static StatementProcessingOptions Default => new();
}
