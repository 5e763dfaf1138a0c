namespace RenlaRa.Application.AI.Validation;

/// <summary>
/// Validates LLM responses for categorization suggestions.
/// </summary>
public interface ICategorizationValidator
{
    /// <summary>
    /// Validates a raw LLM response for a single categorization request.
    /// </summary>
    /// <param name="rawResponse">The raw text response from the LLM.</param>
    /// <param name="allowedCategories">List of valid category names.</param>
    /// <param name="allowedAccounts">List of valid account names.</param>
    /// <param name="providerName">Name of the provider for logging.</param>
    /// <param name="providerTier">Tier level of the provider.</param>
    /// <returns>Validation result with extracted category.</returns>
    ValidationResult Validate(
        string rawResponse,
        IReadOnlyList<string> allowedCategories,
        IReadOnlyList<string> allowedAccounts,
        string providerName,
        int providerTier);

    /// <summary>
    /// Validates a batch LLM response for multiple categorization requests.
    /// </summary>
    /// <param name="rawResponse">The raw text response from the LLM.</param>
    /// <param name="expectedCount">Expected number of categorizations.</param>
    /// <param name="allowedCategories">List of valid category names.</param>
    /// <param name="allowedAccounts">List of valid account names.</param>
    /// <param name="providerName">Name of the provider for logging.</param>
    /// <param name="providerTier">Tier level of the provider.</param>
    /// <returns>Array of validation results, one per expected item.</returns>
    ValidationResult[] ValidateBatch(
        string rawResponse,
        int expectedCount,
        IReadOnlyList<string> allowedCategories,
        IReadOnlyList<string> allowedAccounts,
        string providerName,
        int providerTier);
}
