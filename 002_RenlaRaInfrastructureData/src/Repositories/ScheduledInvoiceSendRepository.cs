/*
 * Queries and stages scheduled invoice send records through the shared EF Core context. Every list
 * query returns matches ordered by due date, earliest first. AddAsync and UpdateAsync only mark
 * entities in the change tracker and nothing here calls SaveChanges, so their changes persist only
 * when the context is saved by the caller.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Infrastructure.Data.Repositories;

public class ScheduledInvoiceSendRepository : IScheduledInvoiceSendRepository
{
    private readonly RenlaRaDbContext _context;

    public ScheduledInvoiceSendRepository(RenlaRaDbContext context)
    {
        _context = context;
    }

    public async Task<ScheduledInvoiceSend?> GetByIdAsync(ScheduledInvoiceSendId id, CancellationToken cancellationToken = default)
        => await _context.ScheduledInvoiceSends.FirstOrDefaultAsync(s => s.Id == id, cancellationToken);

    /// <summary>
    /// Due means due on or before asOf, Pending or Failed, and fewer than three attempts; a Failed
    /// send due yesterday with AttemptCount 2 is returned, while one with AttemptCount 3 is not.
    /// </summary>
    public async Task<IReadOnlyList<ScheduledInvoiceSend>> GetDueAsync(DateOnly asOf, CancellationToken cancellationToken = default)
        => await _context.ScheduledInvoiceSends
            .Where(s => s.DueDate <= asOf
                          && (s.Status == ScheduledInvoiceSendStatus.Pending || s.Status == ScheduledInvoiceSendStatus.Failed)
                          && s.AttemptCount < 3)
            .OrderBy(s => s.DueDate)
            .ToListAsync(cancellationToken);

    /// <summary>
    /// Uses the same status filter as GetDueAsync but ignores due date and attempt count, so Failed
    /// sends with three or more attempts still appear.
    /// </summary>
    public async Task<IReadOnlyList<ScheduledInvoiceSend>> GetOutstandingAsync(CancellationToken cancellationToken = default)
        => await _context.ScheduledInvoiceSends
            .Where(s => s.Status == ScheduledInvoiceSendStatus.Pending || s.Status == ScheduledInvoiceSendStatus.Failed)
            .OrderBy(s => s.DueDate)
            .ToListAsync(cancellationToken);

    public async Task<IReadOnlyList<ScheduledInvoiceSend>> GetByInvoiceIdAsync(InvoiceId invoiceId, CancellationToken cancellationToken = default)
        => await _context.ScheduledInvoiceSends
            .Where(s => s.InvoiceId == invoiceId)
            .OrderBy(s => s.DueDate)
            .ToListAsync(cancellationToken);

    public async Task<IReadOnlyList<ScheduledInvoiceSend>> GetByIdsAsync(IReadOnlyCollection<ScheduledInvoiceSendId> ids, CancellationToken cancellationToken = default)
    {
        // An empty id collection returns at once without querying the database.
        if (ids.Count == 0)
        {
            return Array.Empty<ScheduledInvoiceSend>();
        }

        // Ids with no matching row are simply absent from the result.
        var idList = ids.ToList();
        return await _context.ScheduledInvoiceSends
            .Where(s => idList.Contains(s.Id))
            .OrderBy(s => s.DueDate)
            .ToListAsync(cancellationToken);
    }

    public async Task AddAsync(ScheduledInvoiceSend send, CancellationToken cancellationToken = default)
        => await _context.ScheduledInvoiceSends.AddAsync(send, cancellationToken);

    /// <summary>
    /// Update only marks the entity as modified, so the returned task is already complete.
    /// </summary>
    public Task UpdateAsync(ScheduledInvoiceSend send, CancellationToken cancellationToken = default)
    {
        _context.ScheduledInvoiceSends.Update(send);
        return Task.CompletedTask;
    }
}
