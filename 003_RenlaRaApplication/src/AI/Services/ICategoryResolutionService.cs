using RenlaRa.Domain.Categorization;

namespace RenlaRa.Application.AI.Services;

/// <summary>
/// Resolves suggested category names to existing categories.
/// </summary>
public interface ICategoryResolutionService
{
    /// <summary>
    /// Resolves a suggested category name to a category, or null if none matches.
    /// </summary>
    Task<Category?> ResolveCategoryAsync(string suggestedCategoryName, CancellationToken ct = default);

    /// <summary>
    /// Gets the full path of a category.
    /// </summary>
    Task<string> GetFullPathAsync(Category category, CancellationToken ct = default);
}
