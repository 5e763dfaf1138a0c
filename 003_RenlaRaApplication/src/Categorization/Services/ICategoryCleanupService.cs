namespace RenlaRa.Application.Categorization.Services;

/// <summary>
/// Service for cleaning up duplicate and malformed category names.
/// 
/// Problem: AI tools sometimes create duplicate categories with different typos:
/// - "Utilities: > Gas" AND "Utilities:  >  Gas" AND "Utilities: > Gas:"
/// 
/// This service identifies and merges these duplicates automatically.
/// </summary>
public interface ICategoryCleanupService
{
    /// <summary>
    /// Find all duplicate categories by normalizing names.
    /// Returns a dictionary of normalized name → list of duplicate IDs.
    /// </summary>
    Task<Dictionary<string, List<CategoryDuplicateInfo>>> FindDuplicateSubcategoriesAsync(
        CancellationToken ct = default);

    /// <summary>
    /// Remove duplicate categories, consolidating transaction references.
    /// Keeps the category with the most transaction usage (or clean name if tie).
    /// </summary>
    /// <param name="dryRun">If true, only report what would be changed without modifying data</param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>Statistics about cleanup performed</returns>
    Task<CategoryCleanupResult> CleanupDuplicateCategoriesAsync(
        bool dryRun = false,
        CancellationToken ct = default);
}
