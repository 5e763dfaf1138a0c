namespace RenlaRa.Application.Common.Interfaces;

/// <summary>
/// AI service for intelligent category suggestions for transactions
/// </summary>
public interface IAICategoryService
{
    /// <summary>
    /// Get AI category suggestion for a transaction with hierarchy support
    /// </summary>
    /// <param name="description">Transaction description/payee</param>
    /// <param name="amount">Transaction amount</param>
    /// <param name="existingCategories">List of existing category names including hierarchy (Parent:Child)</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>AI category suggestion with potential hierarchy path</returns>
    Task<AICategorySuggestion?> SuggestCategoryAsync(
        string description,
        decimal amount,
        IEnumerable<string> existingCategories,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Batch process multiple transactions for efficiency with hierarchy support
    /// </summary>
    Task<IDictionary<Guid, AICategorySuggestion>> SuggestCategoriesBatchAsync(
        IEnumerable<TransactionForCategorization> transactions,
        IEnumerable<string> existingCategories,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Check if AI services are available
    /// </summary>
    Task<bool> IsAvailableAsync(CancellationToken cancellationToken = default);
}
