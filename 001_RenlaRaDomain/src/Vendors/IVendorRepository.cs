/*
 * Declares the asynchronous storage and query contract for vendors: fetching by id, filtered
 * lists, uniqueness checks, writes, counts and a compact id-and-name lookup, each taking an
 * optional cancellation token.
 */
namespace RenlaRa.Domain.Vendors;

public interface IVendorRepository
{
    /// <summary>
    /// The result is nullable, so callers must handle a vendor that is not found.
    /// </summary>
    Task<Vendor?> GetByIdAsync(VendorId id, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<Vendor>> GetAllAsync(CancellationToken cancellationToken = default);
    Task<IReadOnlyList<Vendor>> GetActiveAsync(CancellationToken cancellationToken = default);
    Task<IReadOnlyList<Vendor>> GetInactiveAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// activeOnly defaults to true, so callers that omit it get the filtered set and must pass
    /// false to widen it.
    /// </summary>
    Task<IReadOnlyList<Vendor>> Get1099EligibleAsync(bool activeOnly = true, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<Vendor>> GetMissingTaxIdAsync(CancellationToken cancellationToken = default);
    Task<IReadOnlyList<Vendor>> SearchAsync(string searchTerm, bool activeOnly = true, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<Vendor>> GetByIdsAsync(IEnumerable<VendorId> ids, CancellationToken cancellationToken = default);
    /// <summary>
    /// excludeId defaults to null; passing an id lets a caller check a name while leaving one known
    /// vendor out of the match.
    /// </summary>
    Task<bool> ExistsByNameAsync(string name, VendorId? excludeId = null, CancellationToken cancellationToken = default);
    Task<bool> ExistsByEmailAsync(string email, VendorId? excludeId = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// The write methods take the whole Vendor and return no value.
    /// </summary>
    Task AddAsync(Vendor vendor, CancellationToken cancellationToken = default);
    Task UpdateAsync(Vendor vendor, CancellationToken cancellationToken = default);
    Task DeleteAsync(Vendor vendor, CancellationToken cancellationToken = default);
    Task<bool> ExistsAsync(VendorId id, CancellationToken cancellationToken = default);
    Task<int> GetActiveCountAsync(CancellationToken cancellationToken = default);
    Task<int> GetTotalCountAsync(CancellationToken cancellationToken = default);
    Task<int> Get1099EligibleCountAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns named tuples of id and name, not full Vendor objects.
    /// </summary>
    Task<IReadOnlyList<(VendorId Id, string Name)>> GetLookupAsync(bool activeOnly = true, CancellationToken cancellationToken = default);
    Task<bool> HasPaymentHistoryAsync(VendorId id, CancellationToken cancellationToken = default);
}
