using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Import;

namespace RenlaRa.Infrastructure.Data.Repositories;

/// <summary>
/// Repository implementation for BankStatementTemplate entities.
/// Provides CRUD operations and domain-specific queries for template management.
/// </summary>
public class BankStatementTemplateRepository : IBankStatementTemplateRepository
{
    private readonly RenlaRaDbContext _context;

    /// <summary>
    /// Initializes a new instance of the <see cref="BankStatementTemplateRepository"/> class.
    /// </summary>
    /// <param name="context">The RenlaRa database context.</param>
    public BankStatementTemplateRepository(RenlaRaDbContext context)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    /// <summary>
    /// Gets a template by its unique identifier.
    /// </summary>
    /// <param name="id">The template ID.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The template if found; otherwise, null.</returns>
    public async Task<BankStatementTemplate?> GetByIdAsync(BankStatementTemplateId id, CancellationToken ct = default)
    {
        return await _context.BankStatementTemplates
            .FirstOrDefaultAsync(t => t.Id == id, ct);
    }

    /// <summary>
    /// Gets all templates in the repository (unfiltered, not recommended for large datasets).
    /// </summary>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>A collection of all templates.</returns>
    public async Task<IEnumerable<BankStatementTemplate>> GetAllAsync(CancellationToken ct = default)
    {
        // Loads every row into memory in one query, with no filter or paging.
        return await _context.BankStatementTemplates
            .ToListAsync(ct);
    }

    /// <summary>
    /// Adds a new template to the repository.
    /// </summary>
    /// <param name="entity">The template to add.</param>
    /// <param name="ct">Cancellation token.</param>
    public async Task AddAsync(BankStatementTemplate entity, CancellationToken ct = default)
    {
        // Nothing is written until the context saves changes; the caller owns that step.
        await _context.BankStatementTemplates.AddAsync(entity, ct);
    }

    /// <summary>
    /// Updates an existing template in the repository.
    /// </summary>
    /// <param name="entity">The template to update.</param>
    /// <param name="ct">Cancellation token.</param>
    public Task UpdateAsync(BankStatementTemplate entity, CancellationToken ct = default)
    {
        // Update marks the whole entity graph as modified, so every column is written on save, not
        // only changed ones. As with add, saving is left to the caller.
        _context.BankStatementTemplates.Update(entity);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Deletes a template from the repository.
    /// </summary>
    /// <param name="entity">The template to delete.</param>
    /// <param name="ct">Cancellation token.</param>
    public Task DeleteAsync(BankStatementTemplate entity, CancellationToken ct = default)
    {
        // The row is only marked for deletion here; what happens to variants pointing at it
        // through ParentTemplateId depends on the model configuration.
        _context.BankStatementTemplates.Remove(entity);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Checks whether a template with the given ID exists.
    /// </summary>
    /// <param name="id">The template ID.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>True if the template exists; otherwise, false.</returns>
    public async Task<bool> ExistsAsync(BankStatementTemplateId id, CancellationToken ct = default)
    {
        return await _context.BankStatementTemplates
            .AnyAsync(t => t.Id == id, ct);
    }

    /// <summary>
    /// Gets all templates with the same bank fingerprint (exact match).
    /// </summary>
    /// <param name="fingerprint">The bank fingerprint to search for.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Collection of matching templates.</returns>
    public async Task<IEnumerable<BankStatementTemplate>> GetByFingerprintAsync(string fingerprint, CancellationToken ct = default)
    {
        // Deprecated templates are left out, and the rest are ordered by absolute success count, not
        // by rate, so a heavily used template ranks above a small one with a better ratio.
        return await _context.BankStatementTemplates
            .Where(t => t.BankFingerprint == fingerprint)
            .Where(t => t.Status != TemplateStatus.Deprecated)
            .OrderByDescending(t => t.SuccessfulUsageCount)
            .ThenByDescending(t => t.UsageCount)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Gets all templates that match a bank name (partial match).
    /// </summary>
    /// <param name="bankName">Partial or complete bank name to search for.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Collection of matching templates.</returns>
    public async Task<IEnumerable<BankStatementTemplate>> GetByBankNameAsync(string bankName, CancellationToken ct = default)
    {
        // Contains is translated by the provider, so whether the match ignores case depends on the
        // database collation. An empty name matches every template that is not deprecated.
        return await _context.BankStatementTemplates
            .Where(t => t.BankName.Contains(bankName))
            .Where(t => t.Status != TemplateStatus.Deprecated)
            .OrderByDescending(t => t.SuccessfulUsageCount)
            .ThenByDescending(t => t.UsageCount)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Gets all templates that are active or published.
    /// </summary>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Collection of usable templates.</returns>
    public async Task<IEnumerable<BankStatementTemplate>> GetUsableTemplatesAsync(CancellationToken ct = default)
    {
        // Draft, deprecated and any other status are excluded; this is the same status set the best
        // match uses for its strict tiers.
        return await _context.BankStatementTemplates
            .Where(t => t.Status == TemplateStatus.Approved || t.Status == TemplateStatus.Published)
            .OrderByDescending(t => t.SuccessfulUsageCount)
            .ThenByDescending(t => t.UsageCount)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Gets all published templates.
    /// </summary>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Collection of published templates.</returns>
    public async Task<IEnumerable<BankStatementTemplate>> GetPublishedTemplatesAsync(CancellationToken ct = default)
    {
        // Both the IsPublished flag and the Published status must hold; a template with only one
        // of them set is not returned.
        return await _context.BankStatementTemplates
            .Where(t => t.IsPublished)
            .Where(t => t.Status == TemplateStatus.Published)
            .OrderBy(t => t.BankName)
            .ThenByDescending(t => t.Version)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Gets the most usable template for a given fingerprint, falling back to looser matches.
    /// </summary>
    /// <param name="fingerprint">The bank fingerprint to search for.</param>
    /// <param name="bankName">Optional bank name for additional matching.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Best matching template, or null if none found.</returns>
    public async Task<BankStatementTemplate?> GetBestMatchAsync(string fingerprint, string? bankName = null, CancellationToken ct = default)
    {
        // First, try exact fingerprint match with Approved or Published status
        var exactMatch = await _context.BankStatementTemplates
            .Where(t => t.BankFingerprint == fingerprint)
            .Where(t => t.Status == TemplateStatus.Approved || t.Status == TemplateStatus.Published)
            .Where(t => t.UsageCount >= 5) // Minimum testing threshold
            .OrderByDescending(t => t.SuccessfulUsageCount * 100 / (t.UsageCount == 0 ? 1 : t.UsageCount))
            .ThenByDescending(t => t.ApprovalCount)
            .FirstOrDefaultAsync(ct);

        // The first tier accepts only Active or Published templates used at least five times,
        // ranked by integer success percentage: 7 successes out of 8 uses gives 700 / 8 = 87,
        // which beats 6 of 7 (600 / 7 = 85). The zero guard cannot be reached because of the
        // threshold, but it keeps the division defined if the threshold is lowered.
        if (exactMatch is not null)
            return exactMatch;

        // If no exact match, try fingerprint-only match (any status except Deprecated)
        var fingerprintOnlyMatch = await _context.BankStatementTemplates
            .Where(t => t.BankFingerprint == fingerprint)
            .Where(t => t.Status != TemplateStatus.Deprecated)
            .OrderByDescending(t => t.Status)
            .ThenByDescending(t => t.ModifiedAt)
            .FirstOrDefaultAsync(ct);

        // The second tier drops the usage threshold and ranks by the numeric order of the status
        // enum, highest first, then by latest modification, so an untested or lower-status
        // template is still returned for an exact fingerprint.
        if (fingerprintOnlyMatch is not null)
            return fingerprintOnlyMatch;

        // If no fingerprint match but bank name given, try partial match
        if (!string.IsNullOrWhiteSpace(bankName))
        {
            // The bank name tier only runs for a non-blank name and applies the same threshold and
            // percentage ranking as the first tier, so a new template that matches only by name is
            // never chosen.
            var bankNameMatch = await _context.BankStatementTemplates
                .Where(t => t.BankName.Contains(bankName))
                .Where(t => t.Status == TemplateStatus.Approved || t.Status == TemplateStatus.Published)
                .Where(t => t.UsageCount >= 5)
                .OrderByDescending(t => t.SuccessfulUsageCount * 100 / (t.UsageCount == 0 ? 1 : t.UsageCount))
                .ThenByDescending(t => t.ApprovalCount)
                .FirstOrDefaultAsync(ct);

            // Returning null when every tier misses lets the caller decide how to handle an
            // unknown bank.
            if (bankNameMatch is not null)
                return bankNameMatch;
        }

        // No match found
        return null;
    }

    /// <summary>
    /// Gets templates created by a specific user.
    /// </summary>
    /// <param name="userId">The user ID of the template creator.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Collection of templates created by the user.</returns>
    public async Task<IEnumerable<BankStatementTemplate>> GetByUserAsync(string userId, CancellationToken ct = default)
    {
        // Templates of any status are returned, archived ones included, newest modification first.
        return await _context.BankStatementTemplates
            .Where(t => t.CreatedByUserId == userId)
            .OrderByDescending(t => t.ModifiedAt)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Gets all template variants (templates that extend this one).
    /// </summary>
    /// <param name="parentId">The parent template ID.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Collection of variant templates.</returns>
    public async Task<IEnumerable<BankStatementTemplate>> GetVariantsAsync(BankStatementTemplateId parentId, CancellationToken ct = default)
    {
        // Only direct children are returned, newest version first; variants of variants are not
        // included.
        return await _context.BankStatementTemplates
            .Where(t => t.ParentTemplateId == parentId)
            .OrderByDescending(t => t.Version)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Checks whether any template with the given bank fingerprint already exists.
    /// </summary>
    /// <param name="fingerprint">The bank fingerprint to check for.</param>
    /// <param name="excludeId">Optional template ID to exclude from the check (for updates).</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>True if a template with the fingerprint exists; otherwise, false.</returns>
    public async Task<bool> FingerprintExistsAsync(string fingerprint, BankStatementTemplateId? excludeId = null, CancellationToken ct = default)
    {
        // The check covers every status, archived included, so an archived template still counts
        // as taking the fingerprint.
        var query = _context.BankStatementTemplates
            .Where(t => t.BankFingerprint == fingerprint);

        // Pass the template's own ID when updating so that it does not count as a duplicate of
        // itself.
        if (excludeId is not null)
            query = query.Where(t => t.Id != excludeId);

        return await query.AnyAsync(ct);
    }
}
