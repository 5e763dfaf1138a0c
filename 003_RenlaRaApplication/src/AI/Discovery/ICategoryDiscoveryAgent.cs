using RenlaRa.Application.AI.DTOs;

namespace RenlaRa.Application.AI.Discovery;

/// <summary>
/// Proposes a category schema from sample transactions and validates its coverage.
/// </summary>
public interface ICategoryDiscoveryAgent
{
    /// <summary>
    /// Proposes a category schema for the given sample transactions.
    /// </summary>
    Task<CategoryDiscoveryResult> ProposeSchemaAsync(
        IReadOnlyList<CategorizationContextDto> sampleTransactions,
        CancellationToken ct = default);

    /// <summary>
    /// Returns the coverage score of the proposed categories over the sample transactions.
    /// </summary>
    Task<decimal> ValidateCoverageAsync(
        IReadOnlyList<string> proposedCategories,
        IReadOnlyList<CategorizationContextDto> sampleTransactions,
        CancellationToken ct = default);
}
