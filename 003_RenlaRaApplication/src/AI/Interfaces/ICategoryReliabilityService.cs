using RenlaRa.Application.AI.DTOs;

namespace RenlaRa.Application.AI.Interfaces;

/// <summary>
/// Tracks how reliably each category is suggested correctly by the providers.
/// </summary>
public interface ICategoryReliabilityService
{
    /// <summary>
    /// Gets the reliability score of a category.
    /// </summary>
    Task<decimal> GetReliabilityAsync(string categoryName, CancellationToken ct = default);

    /// <summary>
    /// Records a correct suggestion of a category by a provider.
    /// </summary>
    Task RecordCorrectAsync(string categoryName, string providerName, CancellationToken ct = default);

    /// <summary>
    /// Records an incorrect suggestion of a category by a provider.
    /// </summary>
    Task RecordIncorrectAsync(string categoryName, string providerName, CancellationToken ct = default);

    /// <summary>
    /// Gets the names of categories that are currently rejected.
    /// </summary>
    Task<IReadOnlySet<string>> GetRejectedCategoriesAsync(CancellationToken ct = default);

    /// <summary>
    /// Gets reliability statistics for all categories.
    /// </summary>
    Task<IReadOnlyList<CategoryReliabilityStats>> GetAllStatsAsync(CancellationToken ct = default);
}
