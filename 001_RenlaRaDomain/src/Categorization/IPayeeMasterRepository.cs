using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Categorization;

/// <summary>
/// Repository interface for managing master payees.
/// </summary>
public interface IPayeeMasterRepository : IRepository<PayeeMaster, PayeeId>
{
    /// <summary>
    /// Finds a master payee by matching against known raw names.
    /// Used during import to auto-assign payee.
    /// Returns null if no match found.
    /// </summary>
    Task<PayeeMaster?> FindMatchingAsync(string rawPayeeName, CancellationToken ct = default);

    /// <summary>
    /// Gets payees by search term (fuzzy matching on canonical name).
    /// </summary>
    Task<IEnumerable<PayeeMaster>> SearchAsync(string searchTerm, int limit = 20, CancellationToken ct = default);

    /// <summary>
    /// Gets commonly used payees (for quick selection in UI).
    /// </summary>
    Task<IEnumerable<PayeeMaster>> GetMostUsedAsync(int limit = 50, CancellationToken ct = default);

    /// <summary>
    /// Gets recently used payees.
    /// </summary>
    Task<IEnumerable<PayeeMaster>> GetRecentlyUsedAsync(int limit = 20, CancellationToken ct = default);

    /// <summary>
    /// Gets a payee by normalized name.
    /// </summary>
    Task<PayeeMaster?> GetByNormalizedNameAsync(string normalizedName, CancellationToken ct = default);

    /// <summary>
    /// Gets payees that have default categories.
    /// </summary>
    Task<IEnumerable<PayeeMaster>> GetWithDefaultCategoryAsync(CancellationToken ct = default);

    /// <summary>
    /// Gets visible payees only.
    /// </summary>
    Task<IEnumerable<PayeeMaster>> GetVisibleAsync(CancellationToken ct = default);

    /// <summary>
    /// Finds ALL payees whose known raw names match the given raw payee name.
    /// Used by the Payee Resolution rule to find candidate payees before sequence matching.
    /// Returns all matches so the caller can choose the best one.
    /// </summary>
    Task<IReadOnlyList<PayeeMaster>> FindAllMatchingAsync(string rawPayeeName, CancellationToken ct = default);

    /// <summary>
    /// Finds the best matching payee for a raw bank description using the pattern specificity scoring algorithm.
    /// Handles cross-payee ambiguity when multiple payees share raw variants.
    /// Returns null if no pattern matches.
    /// </summary>
    Task<PayeeMaster?> FindByPatternAsync(string rawBankDescription, CancellationToken ct = default);

    /// <summary>
    /// Gets a payee by ID including its patterns.
    /// </summary>
    Task<PayeeMaster?> GetByIdWithPatternsAsync(PayeeId id, CancellationToken ct = default);

    /// <summary>
    /// Gets all payees with patterns pre-loaded (for in-memory matching).
    /// </summary>
    Task<IReadOnlyList<PayeeMaster>> GetAllWithPatternsAsync(CancellationToken ct = default);
    
    /// <summary>
    /// Gets payee-to-category mappings from completed transaction history.
    /// Used by GraniteCategoryClassificationStrategy for few-shot prompt examples.
    /// Each result pairs a payee name with a category that transactions for that payee were assigned.
    /// Ordered by most recent transaction date descending, limited to last 90 days by default.
    /// </summary>
    Task<IReadOnlyList<PayeeCategoryMapping>> GetCategoryMappingsFromTransactionHistoryAsync(
        CancellationToken ct = default);
}
