using RenlaRa.Application.AI.DTOs;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Categorization.Services;

/// <summary>
/// Service for resolving category hierarchies — mapping a path like "Bills:Electric" to an
/// existing CategoryId or creating the appropriate category structure.
/// </summary>
public interface ICategoryHierarchyService
{
    /// <summary>
    /// Resolves a category hierarchy path to a CategoryId — first looks for an existing match,
    /// then creates the hierarchy if not found.
    /// STRICT MODE: Only uses or creates categories of the specified CategorySet type.
    /// </summary>
    /// <param name="categoryPath">Full path like "Bills:Electric" or "Income:Medical"</param>
    /// <param name="categorySet">Which category set to use/create in (Business/NetWorth/Tax)</param>
    /// <param name="ct">Cancellation token</param>
    Task<CategoryId?> ResolveOrCreateAsync(string categoryPath, CategorySetPreference categorySet, CancellationToken ct);

    /// <summary>
    /// Reorganizes "Other" or orphan categories (no Parent, not CategorySet roots) into appropriate
    /// hierarchy structures based on their names.
    /// </summary>
    Task<int> ReorganizeOrphanCategoriesAsync(CategorySetPreference categorySet, CancellationToken ct);
}
