using RenlaRa.Application.Import.QboMigration.DTOs;

namespace RenlaRa.Application.Import.QboMigration.Stages;

/// <summary>
/// Stage 3: Imports transactions from QBO register files into RenlaRa.
/// </summary>
public interface IQboTransactionImportStage
{
    /// <summary>
    /// Creates a new category on the fly for unmapped QBO categories during import.
    /// Uses CreateNew action to parse the category path and create parent-child hierarchy.
    /// </summary>
    Task<Guid?> CreateCategoryOnTheFlyAsync(
        Dictionary<string, Guid> categoryIdMap,
        string categoryPath,
        CancellationToken ct = default);

    /// <summary>
    /// Applies fallback categories to transactions that were imported with placeholder categories.
    /// Called after category mappings are complete (e.g., after AI categorization runs).
    /// </summary>
    Task ApplyFallbackCategoriesAsync(
        Dictionary<Guid, string> transactionsWithFallback,
        Dictionary<string, Guid> categoryIdMap,
        CancellationToken ct = default);

    /// <summary>
    /// Creates payee entities from extracted payee names (Bank.Vendors.*, Bank.Customers.* categories).
    /// </summary>
    Task<int> CreatePayeesAsync(
        IReadOnlyList<QboPayeeInfo> payees,
        Dictionary<string, Guid> categoryIdMap,
        PayeeOptionsDto payeeOptions,
        IProgress<MigrationProgressDto>? progress = null,
        CancellationToken ct = default);
}
