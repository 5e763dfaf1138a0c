/*
 * Reads invoices from an EF Core context and stages changes to them. Lookups go by id, capture id,
 * order id, date range, item description text or creation time, and some of them also load each
 * invoice's Items. Add, update and delete only mark entities in the context's change tracker, so
 * nothing reaches the database until the caller saves the same context.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Amazon;

namespace RenlaRa.Infrastructure.Data.Repositories
{
    public class AmazonInvoiceRepository : IAmazonInvoiceRepository
    {
        /// <summary>
        /// Shared by every method here; changes staged by AddAsync, UpdateAsync and DeleteAsync
        /// stay pending in this context until it is saved.
        /// </summary>
        private readonly RenlaRaDbContext _context;

        public AmazonInvoiceRepository(RenlaRaDbContext context)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        /// <summary>
        /// Returns null when no invoice has this id, and leaves Items unloaded, unlike
        /// GetByIdWithItemsAsync.
        /// </summary>
        public async Task<AmazonInvoice?> GetByIdAsync(AmazonInvoiceId id, CancellationToken cancellationToken = default)
        {
            return await _context.AmazonInvoices
                .FirstOrDefaultAsync(i => i.Id == id, cancellationToken);
        }

        public async Task<AmazonInvoice?> GetByIdWithItemsAsync(AmazonInvoiceId id, CancellationToken cancellationToken = default)
        {
            return await _context.AmazonInvoices
                .Include(i => i.Items)
                .FirstOrDefaultAsync(i => i.Id == id, cancellationToken);
        }

        public async Task<AmazonInvoice?> GetByCaptureIdAsync(AmazonCaptureId captureId, CancellationToken cancellationToken = default)
        {
            return await _context.AmazonInvoices
                .FirstOrDefaultAsync(i => i.CaptureId == captureId, cancellationToken);
        }

        public async Task<AmazonInvoice?> GetByCaptureIdWithItemsAsync(AmazonCaptureId captureId, CancellationToken cancellationToken = default)
        {
            return await _context.AmazonInvoices
                .Include(i => i.Items)
                .FirstOrDefaultAsync(i => i.CaptureId == captureId, cancellationToken);
        }

        /// <summary>
        /// Returns an empty list when nothing matches; sorted oldest first, whereas the other list
        /// queries return newest first.
        /// </summary>
        public async Task<IReadOnlyList<AmazonInvoice>> GetByOrderIdAsync(string orderId, CancellationToken cancellationToken = default)
        {
            return await _context.AmazonInvoices
                .Include(i => i.Items)
                .Where(i => i.OrderId == orderId)
                .OrderBy(i => i.InvoiceDate)
                .ToListAsync(cancellationToken);
        }

        public async Task<IReadOnlyList<AmazonInvoice>> GetAllAsync(CancellationToken cancellationToken = default)
        {
            return await _context.AmazonInvoices
                .OrderByDescending(i => i.InvoiceDate)
                .ToListAsync(cancellationToken);
        }

        public async Task<IReadOnlyList<AmazonInvoice>> GetByDateRangeAsync(DateOnly startDate, DateOnly endDate, CancellationToken cancellationToken = default)
        {
            // Both bounds are inclusive, so a range from March 1 to March 31 keeps invoices dated
            // on either day; a start after the end yields an empty list.
            return await _context.AmazonInvoices
                .Where(i => i.InvoiceDate >= startDate && i.InvoiceDate <= endDate)
                .OrderByDescending(i => i.InvoiceDate)
                .ToListAsync(cancellationToken);
        }

        public async Task<IReadOnlyList<AmazonInvoice>> SearchByItemDescriptionAsync(string searchTerm, CancellationToken cancellationToken = default)
        {
            // Lowercasing both the term and each description makes the match case-insensitive, so
            // "USB" finds "usb cable"; an invoice without any items never matches because Any
            // needs at least one item.
            var normalizedSearch = searchTerm.ToLower();
            return await _context.AmazonInvoices
                .Include(i => i.Items)
                .Where(i => i.Items.Any(item => item.Description.ToLower().Contains(normalizedSearch)))
                .OrderByDescending(i => i.InvoiceDate)
                .ToListAsync(cancellationToken);
        }

        public Task AddAsync(AmazonInvoice invoice, CancellationToken cancellationToken = default)
        {
            _context.AmazonInvoices.Add(invoice);
            return Task.CompletedTask;
        }

        public Task UpdateAsync(AmazonInvoice invoice, CancellationToken cancellationToken = default)
        {
            // Update marks the invoice and the entities reachable from it as modified, so a later
            // save writes all their columns.
            _context.AmazonInvoices.Update(invoice);
            return Task.CompletedTask;
        }

        public Task DeleteAsync(AmazonInvoice invoice, CancellationToken cancellationToken = default)
        {
            _context.AmazonInvoices.Remove(invoice);
            return Task.CompletedTask;
        }

        public async Task<IReadOnlyList<AmazonInvoice>> GetRecentAsync(int count = 10, CancellationToken cancellationToken = default)
        {
            // Ordering by CreatedAt before Take returns the newest count invoices, or all of them
            // when fewer exist.
            return await _context.AmazonInvoices
                .Include(i => i.Items)
                .OrderByDescending(i => i.CreatedAt)
                .Take(count)
                .ToListAsync(cancellationToken);
        }
    }
}
