/*
 * Stores and queries duplicate-resolution rules through an EF Core context, looked up either by id
 * or by account plus fingerprint. Add, update and delete only stage changes on the context, so the
 * caller must save them afterwards. The pattern lookup builds a fingerprint from payee and amount
 * and then uses the fingerprint lookup. Listings put the most applied rules first.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Import;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Infrastructure.Data.Repositories;

public class DuplicateResolutionRepository(RenlaRaDbContext context) : IDuplicateResolutionRepository
{
    /// <summary>
    /// A null context is rejected here, so later calls never see a missing context.
    /// </summary>
    private readonly RenlaRaDbContext _context = context ?? throw new ArgumentNullException(nameof(context));

    public async Task<DuplicateResolution?> GetByIdAsync(DuplicateResolutionId id, CancellationToken ct = default)
    {
        return await _context.DuplicateResolutions
            .FirstOrDefaultAsync(d => d.Id == id, ct);
    }

    public async Task<IEnumerable<DuplicateResolution>> GetAllAsync(CancellationToken ct = default)
    {
        return await _context.DuplicateResolutions
            .OrderByDescending(d => d.AppliedCount)
            .ToListAsync(ct);
    }

    public async Task AddAsync(DuplicateResolution entity, CancellationToken ct = default)
    {
        await _context.DuplicateResolutions.AddAsync(entity, ct);
    }

    /// <summary>
    /// Update marks the entity as modified in the change tracker, and no database work happens
    /// until the caller saves.
    /// </summary>
    public Task UpdateAsync(DuplicateResolution entity, CancellationToken ct = default)
    {
        _context.DuplicateResolutions.Update(entity);
        return Task.CompletedTask;
    }

    public Task DeleteAsync(DuplicateResolution entity, CancellationToken ct = default)
    {
        _context.DuplicateResolutions.Remove(entity);
        return Task.CompletedTask;
    }

    public async Task<bool> ExistsAsync(DuplicateResolutionId id, CancellationToken ct = default)
    {
        return await _context.DuplicateResolutions.AnyAsync(d => d.Id == id, ct);
    }

    public async Task<DuplicateResolution?> FindByFingerprintAsync(Guid accountId, string fingerprint, CancellationToken ct = default)
    {
        return await _context.DuplicateResolutions
            .FirstOrDefaultAsync(d => d.AccountId == accountId && d.Fingerprint == fingerprint, ct);
    }

    /// <summary>
    /// Matches on the same fingerprint that stored rules carry, so payee normalization is up to the
    /// caller.
    /// </summary>
    public async Task<DuplicateResolution?> FindByPatternAsync(Guid accountId, string normalizedPayee, decimal amount, CancellationToken ct = default)
    {
        // Generate fingerprint for lookup
        var roundedAmount = Math.Round(Math.Abs(amount), 0);
        // The sign is dropped and the amount is rounded to whole units with Math.Round's default
        // to-even midpoint rule. For example, -12.5 becomes 12 and 13.5 becomes 14, so a debit and
        // a credit of the same size share one fingerprint.
        var fingerprint = DuplicateResolution.GenerateFingerprint(normalizedPayee, roundedAmount);
        
        return await FindByFingerprintAsync(accountId, fingerprint, ct);
    }

    /// <summary>
    /// When two rules have the same applied count, the newer one comes first.
    /// </summary>
    public async Task<IReadOnlyList<DuplicateResolution>> GetByAccountAsync(Guid accountId, CancellationToken ct = default)
    {
        return await _context.DuplicateResolutions
            .Where(d => d.AccountId == accountId)
            .OrderByDescending(d => d.AppliedCount)
            .ThenByDescending(d => d.CreatedAt)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Rules that were never applied are left out, so fewer than limit rows may come back.
    /// </summary>
    public async Task<IReadOnlyList<DuplicateResolution>> GetMostUsedAsync(int limit = 20, CancellationToken ct = default)
    {
        return await _context.DuplicateResolutions
            .Where(d => d.AppliedCount > 0) // Only rules that have been used
            .OrderByDescending(d => d.AppliedCount)
            .Take(limit)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Uses the same account and fingerprint match as FindByFingerprintAsync, but only checks
    /// whether a row exists.
    /// </summary>
    public async Task<bool> ExistsAsync(Guid accountId, string fingerprint, CancellationToken ct = default)
    {
        return await _context.DuplicateResolutions.AnyAsync(
            d => d.AccountId == accountId && d.Fingerprint == fingerprint, 
            ct);
    }

    /// <summary>
    /// Rows are loaded so they can be removed. The count is of staged removals, not of rows deleted
    /// yet, and it is zero when the account has no rules.
    /// </summary>
    public async Task<int> DeleteByAccountAsync(Guid accountId, CancellationToken ct = default)
    {
        var ruleIds = await _context.DuplicateResolutions
            .Where(d => d.AccountId == accountId)
            .ToListAsync(ct);

        _context.DuplicateResolutions.RemoveRange(ruleIds);

        // Save changes is called by the caller
        return ruleIds.Count;
    }
}
