/*
 * Reads and stages changes to detected subscription records through an Entity Framework Core
 * context passed in by the caller. The query methods filter by id, account, status or date, and
 * each returns a fully loaded list in a fixed order, mostly by payee name or next expected date.
 * Add, update and delete only mark entities on the context and never save, so the caller must save
 * the shared context afterwards for any change to reach the database.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Subscriptions;

namespace RenlaRa.Infrastructure.Data.Repositories;

/// <summary>
/// Repository implementation for detected subscription management.
/// </summary>
public class DetectedSubscriptionRepository : IDetectedSubscriptionRepository
{
    /// <summary>
    /// The context may be shared with other repositories, so changes staged here stay pending until
    /// whoever owns it calls save.
    /// </summary>
    private readonly RenlaRaDbContext _context;

    /// <summary>
    /// Initializes a new instance of the <see cref="DetectedSubscriptionRepository"/> class.
    /// </summary>
    /// <param name="context">Database context.</param>
    public DetectedSubscriptionRepository(RenlaRaDbContext context)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    /// <inheritdoc />
    public async Task<DetectedSubscription?> GetByIdAsync(DetectedSubscriptionId id, CancellationToken ct = default)
    {
        return await _context.DetectedSubscriptions
            .FirstOrDefaultAsync(d => d.Id == id, ct);
    }

    /// <inheritdoc />
    public async Task<IEnumerable<DetectedSubscription>> GetAllAsync(CancellationToken ct = default)
    {
        return await _context.DetectedSubscriptions
            .OrderBy(d => d.PayeeName)
            .ToListAsync(ct);
    }

    /// <inheritdoc />
    public async Task AddAsync(DetectedSubscription entity, CancellationToken ct = default)
    {
        // Only starts tracking the entity; no insert runs until the context is saved.
        await _context.DetectedSubscriptions.AddAsync(entity, ct);
    }

    /// <inheritdoc />
    public Task UpdateAsync(DetectedSubscription entity, CancellationToken ct = default)
    {
        // Marks the whole entity as modified, so every mapped column is written on the next save,
        // not just the ones that changed.
        _context.DetectedSubscriptions.Update(entity);
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task DeleteAsync(DetectedSubscription entity, CancellationToken ct = default)
    {
        // The row is only marked for deletion and stays in the database until the context is
        // saved.
        _context.DetectedSubscriptions.Remove(entity);
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public async Task<bool> ExistsAsync(DetectedSubscriptionId id, CancellationToken ct = default)
    {
        return await _context.DetectedSubscriptions
            .AnyAsync(d => d.Id == id, ct);
    }

    /// <inheritdoc />
    public async Task<IEnumerable<DetectedSubscription>> GetByAccountAsync(AccountId accountId, CancellationToken ct = default)
    {
        return await _context.DetectedSubscriptions
            .Where(d => d.AccountId == accountId)
            .OrderBy(d => d.NextExpectedDate)
            .ToListAsync(ct);
    }

    /// <inheritdoc />
    public async Task<IEnumerable<DetectedSubscription>> GetByStatusAsync(SubscriptionStatus status, CancellationToken ct = default)
    {
        return await _context.DetectedSubscriptions
            .Where(d => d.Status == status)
            .OrderBy(d => d.PayeeName)
            .ToListAsync(ct);
    }

    /// <inheritdoc />
    public async Task<IEnumerable<DetectedSubscription>> GetActiveAsync(CancellationToken ct = default)
    {
        // Active means any status other than these two, so PendingReview records are included too.
        return await _context.DetectedSubscriptions
            .Where(d => d.Status != SubscriptionStatus.Dismissed && d.Status != SubscriptionStatus.Inactive)
            .OrderBy(d => d.NextExpectedDate)
            .ToListAsync(ct);
    }

    /// <inheritdoc />
    /// <remarks>
    /// Fetches all non-dismissed detected subscriptions to support the detection refresh pass. Unlike
    /// <see cref="GetActiveAsync"/>, this includes Inactive records so that statuses can
    /// be re-evaluated for all known payees.
    /// </remarks>
    public async Task<IEnumerable<DetectedSubscription>> GetForDetectionRefreshAsync(CancellationToken ct = default)
    {
        // Sorting by LastDetectionRun ascending puts the records checked longest ago first.
        return await _context.DetectedSubscriptions
            .Where(d => d.Status != SubscriptionStatus.Dismissed)
            .OrderBy(d => d.LastDetectionRun)
            .ToListAsync(ct);
    }

    /// <inheritdoc />
    public async Task<IEnumerable<DetectedSubscription>> GetOverdueAsync(CancellationToken ct = default)
    {
        // Taken once from the local machine clock, so whether a record counts as overdue depends
        // on the server's time zone.
        var today = DateOnly.FromDateTime(DateTime.Today);
        // The comparison is strict: a subscription expected today is not yet overdue.
        return await _context.DetectedSubscriptions
            .Where(d => d.Status == SubscriptionStatus.Active && d.NextExpectedDate < today)
            .OrderBy(d => d.NextExpectedDate)
            .ToListAsync(ct);
    }

    /// <inheritdoc />
    public async Task<IEnumerable<DetectedSubscription>> GetPendingReviewAsync(CancellationToken ct = default)
    {
        return await _context.DetectedSubscriptions
            .Where(d => d.Status == SubscriptionStatus.PendingReview)
            .OrderBy(d => d.PayeeName)
            .ToListAsync(ct);
    }

    /// <inheritdoc />
    public async Task<IEnumerable<DetectedSubscription>> GetInactiveAsync(CancellationToken ct = default)
    {
        return await _context.DetectedSubscriptions
            .Where(d => d.Status == SubscriptionStatus.Inactive)
            .OrderBy(d => d.PayeeName)
            .ToListAsync(ct);
    }

    /// <inheritdoc />
    public async Task<IEnumerable<DetectedSubscription>> GetByDateRangeAsync(DateOnly? startDate, DateOnly? endDate, CancellationToken ct = default)
    {
        var query = _context.DetectedSubscriptions
            .Where(d => d.Status != SubscriptionStatus.Dismissed);

        // Together these keep records whose seen span overlaps the requested range: with a range
        // of days 10 to 20, a record seen from day 5 to day 12 is kept (12 >= 10 and 5 <= 20),
        // while one seen from day 21 onward is dropped. A null bound leaves that side open, and
        // with both null every non-dismissed record is returned.
        if (startDate.HasValue)
        {
            query = query.Where(d => d.LastSeenDate >= startDate.Value);
        }
        if (endDate.HasValue)
        {
            query = query.Where(d => d.FirstSeenDate <= endDate.Value);
        }

        // Ordering is applied last, after the optional filters, so it covers whichever filters
        // were added.
        return await query
            .OrderBy(d => d.NextExpectedDate)
            .ToListAsync(ct);
    }
}
