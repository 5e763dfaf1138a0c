/*
 * Reads vendors through one injected EF Core context and stages adds, updates and deletes on it.
 * Each query starts from the Vendors set and filters by the active flag, 1099 eligibility or text,
 * and every list except GetByIdsAsync is ordered by name. The write methods only change tracked
 * state and none of them calls SaveChanges, so nothing reaches the database until the caller saves
 * the same context. HasPaymentHistoryAsync reads the Transactions set of that context instead of
 * Vendors.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Vendors;

namespace RenlaRa.Infrastructure.Data.Repositories;

/// <summary>
/// Vendors over the context, listed by name.
/// </summary>
public class VendorRepository : IVendorRepository
{
    /// <summary>
    /// Shared by every method. Vendors returned by the queries stay tracked here, and UpdateAsync
    /// relies on that.
    /// </summary>
    private readonly RenlaRaDbContext _context;

    public VendorRepository(RenlaRaDbContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Returns null when no vendor has the id.
    /// </summary>
    public async Task<Vendor?> GetByIdAsync(VendorId id, CancellationToken cancellationToken = default)
        => await _context.Vendors.FirstOrDefaultAsync(v => v.Id == id, cancellationToken);

    public async Task<IReadOnlyList<Vendor>> GetAllAsync(CancellationToken cancellationToken = default)
        => await _context.Vendors.OrderBy(v => v.Name).ToListAsync(cancellationToken);

    public async Task<IReadOnlyList<Vendor>> GetActiveAsync(CancellationToken cancellationToken = default)
        => await _context.Vendors.Where(v => v.IsActive).OrderBy(v => v.Name).ToListAsync(cancellationToken);

    public async Task<IReadOnlyList<Vendor>> GetInactiveAsync(CancellationToken cancellationToken = default)
        => await _context.Vendors.Where(v => !v.IsActive).OrderBy(v => v.Name).ToListAsync(cancellationToken);

    /// <summary>
    /// activeOnly defaults to true, so callers get only active eligible vendors unless they pass
    /// false. The second Where narrows the same query before it is ordered and run.
    /// </summary>
    public async Task<IReadOnlyList<Vendor>> Get1099EligibleAsync(bool activeOnly = true, CancellationToken cancellationToken = default)
    {
        var query = _context.Vendors.Where(v => v.Is1099Eligible);
        if (activeOnly)
            query = query.Where(v => v.IsActive);
        return await query.OrderBy(v => v.Name).ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Active 1099-eligible vendors with no stored tax id.
    /// </summary>
    public async Task<IReadOnlyList<Vendor>> GetMissingTaxIdAsync(CancellationToken cancellationToken = default)
        => await _context.Vendors
            .Where(v => v.Is1099Eligible && v.IsActive && (v.EncryptedTaxId == null || v.EncryptedTaxId == ""))
            .OrderBy(v => v.Name)
            .ToListAsync(cancellationToken);

    /// <summary>
    /// Matches the term anywhere in the name, contact name or email, without regard to case.
    /// </summary>
    public async Task<IReadOnlyList<Vendor>> SearchAsync(string searchTerm, bool activeOnly = true, CancellationToken cancellationToken = default)
    {
        // The term is trimmed and lowered once in memory, and each column is lowered in the query,
        // so " Acme " matches a vendor named "ACME Supplies". A null or whitespace-only term is
        // not rejected here.
        var term = searchTerm.Trim().ToLower();
        var query = _context.Vendors.AsQueryable();
        if (activeOnly)
            query = query.Where(v => v.IsActive);
        // The null checks keep a vendor with no contact name or email from matching on those
        // columns, while the name is always tested.
        query = query.Where(v =>
            v.Name.ToLower().Contains(term) ||
            (v.ContactName != null && v.ContactName.ToLower().Contains(term)) ||
            (v.Email != null && v.Email.ToLower().Contains(term)));
        return await query.OrderBy(v => v.Name).ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<Vendor>> GetByIdsAsync(IEnumerable<VendorId> ids, CancellationToken cancellationToken = default)
    {
        // The ids are materialised once so that Contains runs against a fixed list. Ids that match
        // no vendor are simply absent from the result, and the result is not ordered.
        var idList = ids.ToList();
        return await _context.Vendors.Where(v => idList.Contains(v.Id)).ToListAsync(cancellationToken);
    }

    public async Task<bool> ExistsByNameAsync(string name, VendorId? excludeId = null, CancellationToken cancellationToken = default)
    {
        // Both sides are lowered, so the match ignores case. Passing excludeId lets an edit skip
        // the vendor's own row: renaming vendor A to "acme" counts as a duplicate only if another
        // vendor already has that name.
        var query = _context.Vendors.Where(v => v.Name.ToLower() == name.ToLower());
        if (excludeId is not null)
            query = query.Where(v => v.Id != excludeId);
        return await query.AnyAsync(cancellationToken);
    }

    public async Task<bool> ExistsByEmailAsync(string email, VendorId? excludeId = null, CancellationToken cancellationToken = default)
    {
        // Vendors with no email never match.
        var query = _context.Vendors.Where(v => v.Email != null && v.Email.ToLower() == email.ToLower());
        if (excludeId is not null)
            query = query.Where(v => v.Id != excludeId);
        return await query.AnyAsync(cancellationToken);
    }

    public async Task AddAsync(Vendor vendor, CancellationToken cancellationToken = default)
        => await _context.Vendors.AddAsync(vendor, cancellationToken);

    /// <summary>
    /// A vendor loaded by this context is already tracked, so its changes are picked up when the
    /// context saves. Only a detached instance is attached with Update, which marks all of its
    /// properties modified. The method awaits nothing and returns a completed task.
    /// </summary>
    public Task UpdateAsync(Vendor vendor, CancellationToken cancellationToken = default)
    {
        if (_context.Entry(vendor).State == EntityState.Detached)
            _context.Vendors.Update(vendor);
        return Task.CompletedTask;
    }

    public Task DeleteAsync(Vendor vendor, CancellationToken cancellationToken = default)
    {
        // This only marks the entity deleted; the row is removed when the context saves.
        _context.Vendors.Remove(vendor);
        return Task.CompletedTask;
    }

    public async Task<bool> ExistsAsync(VendorId id, CancellationToken cancellationToken = default)
        => await _context.Vendors.AnyAsync(v => v.Id == id, cancellationToken);

    public async Task<int> GetActiveCountAsync(CancellationToken cancellationToken = default)
        => await _context.Vendors.CountAsync(v => v.IsActive, cancellationToken);

    public async Task<int> GetTotalCountAsync(CancellationToken cancellationToken = default)
        => await _context.Vendors.CountAsync(cancellationToken);

    /// <summary>
    /// Unlike Get1099EligibleAsync, this count is always limited to active vendors.
    /// </summary>
    public async Task<int> Get1099EligibleCountAsync(CancellationToken cancellationToken = default)
        => await _context.Vendors.CountAsync(v => v.Is1099Eligible && v.IsActive, cancellationToken);

    public async Task<IReadOnlyList<(VendorId Id, string Name)>> GetLookupAsync(bool activeOnly = true, CancellationToken cancellationToken = default)
    {
        var query = _context.Vendors.AsQueryable();
        if (activeOnly)
            query = query.Where(v => v.IsActive);
        // The anonymous projection reads only the id and name columns. Each row is then turned
        // into a tuple in memory.
        var rows = await query.OrderBy(v => v.Name).Select(v => new { v.Id, v.Name }).ToListAsync(cancellationToken);
        return rows.Select(r => (r.Id, r.Name)).ToList();
    }

    /// <summary>
    /// True when any transaction names the vendor.
    /// </summary>
    public async Task<bool> HasPaymentHistoryAsync(VendorId id, CancellationToken cancellationToken = default)
        => await _context.Transactions.AnyAsync(t => t.VendorId == id, cancellationToken);
}
