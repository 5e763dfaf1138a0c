/*
 * Reads payee master records through an EF Core context, stages changes to them, and resolves raw
 * payee names or bank descriptions to a stored payee. Add, update and delete only change the
 * context's change tracker and call no save here, so the caller must save the context for them to
 * persist. The matching methods pass input through PayeeMaster.NormalizeName and compare it
 * against the stored NormalizedName, skip hidden payees, and break ties by usage count. The last
 * method builds in memory a most-common-category suggestion for each payee from the transaction
 * history.
 */
namespace RenlaRa.Infrastructure.Data.Repositories;

using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

public class PayeeMasterRepository(RenlaRaDbContext context) : IPayeeMasterRepository
{
    /// <summary>
    /// A null context fails here at construction rather than at the first query.
    /// </summary>
    private readonly RenlaRaDbContext context = context ?? throw new ArgumentNullException(nameof(context));

    /// <summary>
    /// Yields null when no payee has the id, despite the non-nullable return type, and hidden
    /// payees are included.
    /// </summary>
    public async Task<PayeeMaster> GetByIdAsync(PayeeId id, CancellationToken ct = default)
    {
        return await context.PayeeMasters
            .FirstOrDefaultAsync(p => p.Id == id, ct);
    }

    public async Task<IEnumerable<PayeeMaster>> GetAllAsync(CancellationToken ct = default)
    {
        return await context.PayeeMasters
            .OrderBy(p => p.Name)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Only begins tracking the entity as added; no row is written until the context is saved.
    /// </summary>
    public async Task AddAsync(PayeeMaster entity, CancellationToken ct = default)
    {
        await context.PayeeMasters.AddAsync(entity, ct);
    }

    /// <summary>
    /// No I/O happens, so a completed task is returned; the entity is marked modified in the
    /// tracker and waits for a save.
    /// </summary>
    public Task UpdateAsync(PayeeMaster entity, CancellationToken ct = default)
    {
        context.PayeeMasters.Update(entity);
        return Task.CompletedTask;
    }

    public Task DeleteAsync(PayeeMaster entity, CancellationToken ct = default)
    {
        context.PayeeMasters.Remove(entity);
        return Task.CompletedTask;
    }

    public async Task<bool> ExistsAsync(PayeeId id, CancellationToken ct = default)
    {
        return await context.PayeeMasters.AnyAsync(p => p.Id == id, ct);
    }

    /// <summary>
    /// Works in two stages: an exact normalized match wins outright, otherwise a prefix match in
    /// either direction is taken. For example, a stored "shop" and an input that normalizes to
    /// "shop online" match because the input starts with the stored name. Among several prefix
    /// candidates the one with the highest UsageCount is returned, and null when neither stage
    /// finds one.
    /// </summary>
    public async Task<PayeeMaster> FindMatchingAsync(string rawPayeeName, CancellationToken ct = default)
    {
        var normalizedName = PayeeMaster.NormalizeName(rawPayeeName);

        // Input that normalizes to nothing returns null before either query runs.
        if (string.IsNullOrWhiteSpace(normalizedName))
        {
            return null;
        }

        // Try exact match on normalized name
        var exactMatch = await context.PayeeMasters
            .Where(p => !p.IsHidden)
            .FirstOrDefaultAsync(p => p.NormalizedName == normalizedName, ct);

        if (exactMatch is not null)
        {
            return exactMatch;
        }

        // Try partial match (payee name contains or starts with the normalized name)
        var partialMatch = await context.PayeeMasters
            .Where(p => !p.IsHidden)
            .Where(p => p.NormalizedName.StartsWith(normalizedName) || normalizedName.StartsWith(p.NormalizedName))
            .OrderByDescending(p => p.UsageCount)
            .FirstOrDefaultAsync(ct);

        return partialMatch;
    }

    /// <summary>
    /// Matches the term as a case-insensitive substring of the display name or the normalized name.
    /// The term is trimmed and lowered but not passed through NormalizeName, and a null term throws
    /// on Trim. Results are capped at limit, ordered by usage and then by name so that ties come
    /// out in a fixed order.
    /// </summary>
    public async Task<IEnumerable<PayeeMaster>> SearchAsync(string searchTerm, int limit = 20, CancellationToken ct = default)
    {
        var normalizedTerm = searchTerm.Trim().ToLowerInvariant();

        return await context.PayeeMasters
            .Where(p => !p.IsHidden)
            .Where(p => p.Name.ToLower().Contains(normalizedTerm) || p.NormalizedName.Contains(normalizedTerm))
            .OrderByDescending(p => p.UsageCount)
            .ThenBy(p => p.Name)
            .Take(limit)
            .ToListAsync(ct);
    }

    public async Task<IEnumerable<PayeeMaster>> GetMostUsedAsync(int limit = 50, CancellationToken ct = default)
    {
        return await context.PayeeMasters
            .Where(p => !p.IsHidden)
            .OrderByDescending(p => p.UsageCount)
            .Take(limit)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Payees with no LastUsedAt are left out rather than sorted to the end.
    /// </summary>
    public async Task<IEnumerable<PayeeMaster>> GetRecentlyUsedAsync(int limit = 20, CancellationToken ct = default)
    {
        return await context.PayeeMasters
            .Where(p => !p.IsHidden && p.LastUsedAt != null)
            .OrderByDescending(p => p.LastUsedAt)
            .Take(limit)
            .ToListAsync(ct);
    }

    /// <summary>
    /// The argument is compared as given, so callers must pass a name already normalized with
    /// PayeeMaster.NormalizeName.
    /// </summary>
    public async Task<PayeeMaster> GetByNormalizedNameAsync(string normalizedName, CancellationToken ct = default)
    {
        return await context.PayeeMasters
            .Where(p => !p.IsHidden)
            .FirstOrDefaultAsync(p => p.NormalizedName == normalizedName, ct);
    }

    public async Task<IEnumerable<PayeeMaster>> GetWithDefaultCategoryAsync(CancellationToken ct = default)
    {
        return await context.PayeeMasters
            .Where(p => p.DefaultCategoryId != null)
            .OrderBy(p => p.Name)
            .ToListAsync(ct);
    }

    public async Task<IEnumerable<PayeeMaster>> GetVisibleAsync(CancellationToken ct = default)
    {
        return await context.PayeeMasters
            .Where(p => !p.IsHidden)
            .OrderBy(p => p.Name)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Returns every candidate that FindMatchingAsync would weigh, with exact and prefix matches
    /// mixed and ranked only by UsageCount, so an exact match is not guaranteed to come first.
    /// There is no early return for blank input.
    /// </summary>
    public async Task<IReadOnlyList<PayeeMaster>> FindAllMatchingAsync(string rawPayeeName, CancellationToken ct = default)
    {
        var normalizedName = PayeeMaster.NormalizeName(rawPayeeName);

        return await context.PayeeMasters
            .Where(p => !p.IsHidden)
            .Where(p => p.NormalizedName == normalizedName
                || p.NormalizedName.StartsWith(normalizedName)
                || normalizedName.StartsWith(p.NormalizedName))
            .OrderByDescending(p => p.UsageCount)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Tries three steps in order and stops at the first hit: an exact match on a stored pattern,
    /// then a prefix match in either direction on a pattern, then the same name matching that
    /// FindAllMatchingAsync uses. Only patterns whose payee is visible are joined.
    /// </summary>
    public async Task<PayeeMaster> FindByPatternAsync(string rawBankDescription, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(rawBankDescription))
        {
            return null;
        }

        var normalizedInput = PayeeMaster.NormalizeName(rawBankDescription);

        // Step 1: Exact pattern match
        var patternMatch = await context.PayeePatterns
            .Join(context.PayeeMasters.Where(pm => !pm.IsHidden),
                  p => p.PayeeMasterId,
                  pm => pm.Id,
                  (p, pm) => new { p, pm })
            .Where(x => x.p.NormalizedPattern == normalizedInput)
            .Select(x => x.pm.Id)
            .FirstOrDefaultAsync(ct);

        // The pattern queries fetch only the payee id, so the payee is loaded again with its
        // Patterns included. This returns the same shape as step 3.
        if (patternMatch != null)
        {
            return await context.PayeeMasters
                .Include(pm => pm.Patterns)
                .FirstOrDefaultAsync(pm => pm.Id == patternMatch, ct);
        }

        // Step 2: Fuzzy pattern match (pattern starts with input OR input starts with pattern)
        var fuzzyPatternMatch = await context.PayeePatterns
            .Join(context.PayeeMasters.Where(pm => !pm.IsHidden),
                  p => p.PayeeMasterId,
                  pm => pm.Id,
                  (p, pm) => new { p, pm })
            .Where(x => x.p.NormalizedPattern.StartsWith(normalizedInput)
                     || normalizedInput.StartsWith(x.p.NormalizedPattern))
            .OrderByDescending(x => x.p.MatchCount)
            .Select(x => x.pm.Id)
            .FirstOrDefaultAsync(ct);

        if (fuzzyPatternMatch != null)
        {
            return await context.PayeeMasters
                .Include(pm => pm.Patterns)
                .FirstOrDefaultAsync(pm => pm.Id == fuzzyPatternMatch, ct);
        }

        // Step 3: Fall back to name matching
        return await context.PayeeMasters
            .Include(pm => pm.Patterns)
            .Where(pm => !pm.IsHidden)
            .Where(pm => pm.NormalizedName == normalizedInput
                || pm.NormalizedName.StartsWith(normalizedInput)
                || normalizedInput.StartsWith(pm.NormalizedName))
            .OrderByDescending(pm => pm.UsageCount)
            .FirstOrDefaultAsync(ct);
    }

    public async Task<PayeeMaster> GetByIdWithPatternsAsync(PayeeId id, CancellationToken ct = default)
    {
        return await context.PayeeMasters
            .Include(pm => pm.Patterns)
            .FirstOrDefaultAsync(pm => pm.Id == id, ct);
    }

    public async Task<IReadOnlyList<PayeeMaster>> GetAllWithPatternsAsync(CancellationToken ct = default)
    {
        return await context.PayeeMasters
            .Include(pm => pm.Patterns)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Every categorized transaction that has a payee name is pulled into memory, and the grouping
    /// runs client-side because it keys on NormalizeName.
    /// </summary>
    public async Task<IReadOnlyList<PayeeCategoryMapping>> GetCategoryMappingsFromTransactionHistoryAsync(CancellationToken ct = default)
    {
        // Get all transactions with categories
        var transactionsWithCategories = await context.Transactions
            .Where(t => t.CategoryId != null && t.PayeeDisplayName != null && t.PayeeDisplayName != "")
            .Select(t => new { t.PayeeDisplayName, CategoryId = t.CategoryId.Value, t.BusinessType })
            .ToListAsync(ct);

        // Group by normalized payee name
        var groupedByPayee = transactionsWithCategories
            .GroupBy(t => PayeeMaster.NormalizeName(t.PayeeDisplayName))
            .Where(g => !string.IsNullOrWhiteSpace(g.Key))
            .Select(g =>
            {
                // Find the most common category for this payee
                var categoryGroup = g.GroupBy(t => t.CategoryId)
                    .OrderByDescending(cg => cg.Count())
                    .First();

                // The query has no ordering, so which raw spelling becomes the display name
                // depends on the order the database returned the rows.
                var representativeName = g.First().PayeeDisplayName;

                return new PayeeCategoryMapping(
                    NormalizedName: g.Key,
                    DisplayName: representativeName,
                    CategoryId: categoryGroup.Key,
                    BusinessType: categoryGroup.First().BusinessType,
                    TransactionCount: g.Count());
            })
            .ToList();

        return groupedByPayee;
    }
}
