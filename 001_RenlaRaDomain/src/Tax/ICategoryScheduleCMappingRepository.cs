/*
 * Declares storage for mappings from transaction categories to Schedule C lines: lookups by
 * mapping id, category or line, full listing, and add, update, delete and bulk removal.
 */
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Tax;

/// <summary>
/// Repository for CategoryScheduleCMapping aggregate
/// </summary>
public interface ICategoryScheduleCMappingRepository
{
    Task<CategoryScheduleCMapping?> GetByIdAsync(CategoryScheduleCMappingId id, CancellationToken ct = default);
    Task<CategoryScheduleCMapping?> GetByCategoryIdAsync(CategoryId categoryId, CancellationToken ct = default);
    Task<IReadOnlyList<CategoryScheduleCMapping>> GetAllAsync(CancellationToken ct = default);
    /// <summary>
    /// Returns a list because several categories may map to the same line.
    /// </summary>
    Task<IReadOnlyList<CategoryScheduleCMapping>> GetByScheduleCLineAsync(ScheduleCLine line, CancellationToken ct = default);
    Task AddAsync(CategoryScheduleCMapping mapping, CancellationToken ct = default);
    Task UpdateAsync(CategoryScheduleCMapping mapping, CancellationToken ct = default);
    Task DeleteAsync(CategoryScheduleCMapping mapping, CancellationToken ct = default);
    Task DeleteByCategoryIdAsync(CategoryId categoryId, CancellationToken ct = default);
    Task DeleteAllAsync(CancellationToken ct = default);
    /// <summary>
    /// Answers whether a category has a mapping without loading it, unlike GetByCategoryIdAsync.
    /// </summary>
    Task<bool> ExistsForCategoryAsync(CategoryId categoryId, CancellationToken ct = default);
}
