namespace RenlaRa.Application.Transactions.DTOs;

/// <summary>
/// Result of an auto-categorization operation on multiple transactions.
/// </summary>
public record AutoCategorizationResultDto
{
    /// <summary>Total number of transactions processed.</summary>
    public int TotalProcessed { get; init; }

    /// <summary>Number of transactions with AI suggestions.</summary>
    public int SuggestionsGenerated { get; init; }

    /// <summary>Number of transactions with auto-applied categories.</summary>
    public int AutoApplied { get; init; }

    /// <summary>Number of transactions that failed to process.</summary>
    public int Failed { get; init; }

    /// <summary>Individual results for each processed transaction.</summary>
    public IReadOnlyList<TransactionCategorizationResultDto> Results { get; init; } = Array.Empty<TransactionCategorizationResultDto>();
}

/// <summary>
/// Result of categorization for a single transaction.
/// </summary>
public record TransactionCategorizationResultDto
{
    /// <summary>The transaction that was processed.</summary>
    public Guid TransactionId { get; init; }

    /// <summary>Whether an AI suggestion was generated.</summary>
    public bool HasSuggestion { get; init; }

    /// <summary>Whether the suggestion was auto-applied (confidence ≥ threshold).</summary>
    public bool WasApplied { get; init; }

    /// <summary>The suggested category ID, if any.</summary>
    public Guid? SuggestedCategoryId { get; init; }

    /// <summary>The suggested category name, if any.</summary>
    public string? SuggestedCategoryName { get; init; }

    /// <summary>The confidence score.</summary>
    public decimal Confidence { get; init; }

    /// <summary>The AI provider used, if any.</summary>
    public string? ProviderName { get; init; }

    /// <summary>Whether this is a new category suggestion.</summary>
    public bool IsNewCategorySuggestion { get; init; }

    /// <summary>Whether this is a transfer suggestion.</summary>
    public bool IsTransferSuggestion { get; init; }

    /// <summary>The transfer destination account, if identified.</summary>
    public string? TransferAccountName { get; init; }

    /// <summary>The ID of the paired transaction, if created.</summary>
    public Guid? TransferPairedTransactionId { get; init; }

    /// <summary>Error message if processing failed.</summary>
    public string? Error { get; init; }
}
