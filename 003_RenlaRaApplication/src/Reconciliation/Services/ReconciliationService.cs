/*
 * Defines the immutable records used around reconciliation: validation input and outcome, a
 * suggested adjustment, progress figures and options for transaction matching. Apart from two
 * small factories, one computed amount and the option presets, the types only carry data, and each
 * preset builds a new instance on every access.
 */
namespace RenlaRa.Application.Reconciliation.Services;

/// <summary>
/// Data required for reconciliation validation
/// </summary>
public record ReconciliationTransactionData(
    Guid TransactionId,
    decimal Amount,
    bool IsCleared);

/// <summary>
/// Result of reconciliation validation
/// </summary>
public record ReconciliationValidationResult
{
    public bool IsValid { get; init; }
    public IReadOnlyList<string> Errors { get; init; } = Array.Empty<string>();
    public decimal Difference { get; init; }

    /// <summary>
    /// Errors stays empty and Difference stays 0 on a valid result.
    /// </summary>
    public static ReconciliationValidationResult Valid() => new() { IsValid = true };

    /// <summary>
    /// The errors sequence is enumerated once into a list here, so later changes to the source do
    /// not reach the result.
    /// </summary>
    public static ReconciliationValidationResult Invalid(IEnumerable<string> errors, decimal difference = 0) => new()
    {
        IsValid = false,
        Errors = errors.ToList(),
        Difference = difference
    };
}

/// <summary>
/// Suggested adjustment transaction for reconciliation
/// </summary>
public record AdjustmentSuggestion
{
    public decimal Amount { get; init; }
    public bool IsDeposit { get; init; }
    public string SuggestedMemo { get; init; } = string.Empty;
    /// <summary>
    /// Withdrawals come out negative: Amount 25 with IsDeposit false gives -25.
    /// </summary>
    public decimal SignedAmount => IsDeposit ? Amount : -Amount;
}

/// <summary>
/// Reconciliation progress information
/// </summary>
public record ReconciliationProgress
{
    public decimal ClearedBalance { get; init; }
    public decimal TargetBalance { get; init; }
    public decimal Difference { get; init; }
    public bool IsComplete { get; init; }
    public int ProgressPercentage { get; init; }
}

/// <summary>
/// Configuration for transaction matching algorithm
/// </summary>
public record TransactionMatchingOptions
{
    public int MinimumConfidenceThreshold { get; init; } = 70;
    public decimal AmountTolerance { get; init; } = 0.01m;
    public int MaxDateDifferenceInDays { get; init; } = 7;
    public bool IncludeMediumConfidence { get; init; } = false;

    public static TransactionMatchingOptions Default => new();

    /// <summary>
    /// Only the threshold and day window change, so AmountTolerance stays 0.01 and
    /// medium-confidence matches stay excluded.
    /// </summary>
    public static TransactionMatchingOptions Strict => new()
    {
        MinimumConfidenceThreshold = 80,
        MaxDateDifferenceInDays = 3
    };

    /// <summary>
    /// This is the only preset that turns on IncludeMediumConfidence, alongside a lower threshold
    /// of 50 and a 14-day window.
    /// </summary>
    public static TransactionMatchingOptions Relaxed => new()
    {
        MinimumConfidenceThreshold = 50,
        IncludeMediumConfidence = true,
        MaxDateDifferenceInDays = 14
    };
}
