/*
 * Reads and stages PropertyValuation entities through one injected RenlaRaDbContext. The account
 * queries filter by AccountId and sort newest ValuationDate first. Add and Delete only change the
 * context's tracked state, so nothing reaches the database until the caller saves the context.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.RealEstate;

namespace RenlaRa.Infrastructure.Data.Repositories;

public class PropertyValuationRepository : IPropertyValuationRepository
{
    private readonly RenlaRaDbContext _context;

    public PropertyValuationRepository(RenlaRaDbContext context)
    {
        // A null context is rejected here, so the other methods use it without checks.
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    /// <inheritdoc/>
    public async Task<PropertyValuation?> GetByIdAsync(PropertyValuationId id, CancellationToken ct = default)
    {
        return await _context.PropertyValuations
            .FirstOrDefaultAsync(pv => pv.Id == id, ct);
    }

    /// <inheritdoc/>
    public async Task<IReadOnlyList<PropertyValuation>> GetByAccountAsync(AccountId accountId, CancellationToken ct = default)
    {
        return await _context.PropertyValuations
            .Where(pv => pv.AccountId == accountId)
            .OrderByDescending(pv => pv.ValuationDate)
            .ToListAsync(ct);
    }

    /// <inheritdoc/>
    public async Task<PropertyValuation?> GetLatestByAccountAsync(AccountId accountId, CancellationToken ct = default)
    {
        // Uses the same filter and order as GetByAccountAsync but returns only the newest row, or
        // null when the account has none.
        return await _context.PropertyValuations
            .Where(pv => pv.AccountId == accountId)
            .OrderByDescending(pv => pv.ValuationDate)
            .FirstOrDefaultAsync(ct);
    }

    /// <inheritdoc/>
    public async Task<IReadOnlyList<PropertyValuation>> GetLatestByMethodAsync(
        AccountId accountId, ValuationMethod method, CancellationToken ct = default)
    {
        // Returns every valuation of this method for the account, newest first, or an empty list
        // when none match; the int casts compare the enum values.
        return await _context.PropertyValuations
            .Where(pv => pv.AccountId == accountId && (int)pv.Method == (int)method)
            .OrderByDescending(pv => pv.ValuationDate)
            .ToListAsync(ct);
    }

    /// <inheritdoc/>
    public async Task AddAsync(PropertyValuation valuation, CancellationToken ct = default)
    {
        // Only marks the entity as Added; the insert runs when the context is saved.
        await _context.PropertyValuations.AddAsync(valuation, ct);
    }

    /// <inheritdoc/>
    public Task DeleteAsync(PropertyValuation valuation, CancellationToken ct = default)
    {
        // Remove is synchronous and only marks the entity Deleted, so a completed task is
        // returned.
        _context.PropertyValuations.Remove(valuation);
        return Task.CompletedTask;
    }
}
