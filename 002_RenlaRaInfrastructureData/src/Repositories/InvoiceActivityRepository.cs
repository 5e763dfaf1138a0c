/*
 * Reads and stages invoice activity records through the injected RenlaRaDbContext. Lookups filter
 * the InvoiceActivities set by activity id, invoice id or activity type, and the list queries
 * return the newest entries first by OccurredAt. Adding only tracks an entity in the context, and
 * it is written when SaveChanges runs on that same context instance.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Infrastructure.Data.Repositories;

public class InvoiceActivityRepository : IInvoiceActivityRepository
{
    private readonly RenlaRaDbContext _context;

    public InvoiceActivityRepository(RenlaRaDbContext context)
    {
        _context = context;
    }

    public async Task<InvoiceActivity?> GetByIdAsync(InvoiceActivityId id, CancellationToken cancellationToken = default)
    {
        // Returns null when no activity has the given id.
        return await _context.InvoiceActivities
            .FirstOrDefaultAsync(a => a.Id == id, cancellationToken);
    }

    public async Task<IReadOnlyList<InvoiceActivity>> GetByInvoiceIdAsync(InvoiceId invoiceId, CancellationToken cancellationToken = default)
    {
        return await _context.InvoiceActivities
            .Where(a => a.InvoiceId == invoiceId)
            .OrderByDescending(a => a.OccurredAt)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<InvoiceActivity>> GetByInvoiceIdAndTypeAsync(InvoiceId invoiceId, InvoiceActivityType activityType, CancellationToken cancellationToken = default)
    {
        return await _context.InvoiceActivities
            .Where(a => a.InvoiceId == invoiceId && (int)a.ActivityType == (int)activityType)
            .OrderByDescending(a => a.OccurredAt)
            .ToListAsync(cancellationToken);
    }

    public async Task AddAsync(InvoiceActivity activity, CancellationToken cancellationToken = default)
    {
        // Marks the activity as Added in the change tracker without saving it.
        await _context.InvoiceActivities.AddAsync(activity, cancellationToken);
    }

    public async Task<IReadOnlyList<InvoiceActivity>> GetRecentAsync(int count = 50, CancellationToken cancellationToken = default)
    {
        // Spans all invoices, so the default returns the 50 latest activities overall, and a count
        // of zero gives an empty list.
        return await _context.InvoiceActivities
            .OrderByDescending(a => a.OccurredAt)
            .Take(count)
            .ToListAsync(cancellationToken);
    }
}
