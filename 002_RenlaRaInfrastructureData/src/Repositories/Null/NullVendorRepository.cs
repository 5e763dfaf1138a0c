/*
 * Acts as a vendor store with nothing in it. Id lookups give null, and every listing, search and
 * batch fetch gives an empty list. Name, email and existence checks give false, counts give zero,
 * and no vendor has payment history. Writes complete immediately and keep nothing, so the class
 * holds no state and its methods need no calling order. Unlike the other null repositories here,
 * its plain GetAllAsync returns a read-only list.
 */
using RenlaRa.Domain.Vendors;

namespace RenlaRa.Infrastructure.Data.Repositories.Null;

/// <summary>
/// Null object implementation of IVendorRepository.
/// Returns empty results for all queries, useful for:
/// - Gradual migration (replace handler repositories one at a time)
/// - Testing handlers without database
/// - Feature flags that disable vendor functionality
/// </summary>
public class NullVendorRepository : IVendorRepository
{
    public Task<Vendor?> GetByIdAsync(VendorId id, CancellationToken cancellationToken = default)
        => Task.FromResult<Vendor?>(null);

    public Task<IReadOnlyList<Vendor>> GetAllAsync(CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Vendor>>([]);

    public Task<IReadOnlyList<Vendor>> GetActiveAsync(CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Vendor>>([]);

    public Task<IReadOnlyList<Vendor>> GetInactiveAsync(CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Vendor>>([]);

    public Task<IReadOnlyList<Vendor>> Get1099EligibleAsync(bool activeOnly = true, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Vendor>>([]);

    public Task<IReadOnlyList<Vendor>> GetMissingTaxIdAsync(CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Vendor>>([]);

    public Task<IReadOnlyList<Vendor>> SearchAsync(string searchTerm, bool activeOnly = true, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Vendor>>([]);

    /// <summary>
    /// The ids are never enumerated, so a null or empty sequence also gives an empty list.
    /// </summary>
    public Task<IReadOnlyList<Vendor>> GetByIdsAsync(IEnumerable<VendorId> ids, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Vendor>>([]);

    /// <summary>
    /// The name and email checks both report no clash, so any value passes a uniqueness test
    /// regardless of excludeId.
    /// </summary>
    public Task<bool> ExistsByNameAsync(string name, VendorId? excludeId = null, CancellationToken cancellationToken = default)
        => Task.FromResult(false);

    public Task<bool> ExistsByEmailAsync(string email, VendorId? excludeId = null, CancellationToken cancellationToken = default)
        => Task.FromResult(false);

    public Task AddAsync(Vendor vendor, CancellationToken cancellationToken = default)
        => Task.CompletedTask;

    public Task UpdateAsync(Vendor vendor, CancellationToken cancellationToken = default)
        => Task.CompletedTask;

    public Task DeleteAsync(Vendor vendor, CancellationToken cancellationToken = default)
        => Task.CompletedTask;

    public Task<bool> ExistsAsync(VendorId id, CancellationToken cancellationToken = default)
        => Task.FromResult(false);

    /// <summary>
    /// The active, total and 1099-eligible counts all read zero, consistent with the empty listings
    /// above.
    /// </summary>
    public Task<int> GetActiveCountAsync(CancellationToken cancellationToken = default)
        => Task.FromResult(0);

    public Task<int> GetTotalCountAsync(CancellationToken cancellationToken = default)
        => Task.FromResult(0);

    public Task<int> Get1099EligibleCountAsync(CancellationToken cancellationToken = default)
        => Task.FromResult(0);

    /// <summary>
    /// Lookups return id and name pairs, and there are none for either value of activeOnly.
    /// </summary>
    public Task<IReadOnlyList<(VendorId Id, string Name)>> GetLookupAsync(bool activeOnly = true, CancellationToken cancellationToken = default)
    {
        // The typed local gives the collection expression its target type. Passing [] straight to
        // FromResult would leave nothing to infer the element type from and would not compile.
        IReadOnlyList<(VendorId Id, string Name)> empty = [];
        return Task.FromResult(empty);
    }

    /// <summary>
    /// Gives false for every id, including ones that were never added.
    /// </summary>
    public Task<bool> HasPaymentHistoryAsync(VendorId id, CancellationToken cancellationToken = default)
        => Task.FromResult(false);
}
