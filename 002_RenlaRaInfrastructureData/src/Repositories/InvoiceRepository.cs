/*
 * Reads invoices and stages changes to them through one injected context. Most reads start from
 * Full, so each invoice arrives with its line items and payments. Lists use the Newest ordering
 * unless they sort by due date. The unpaid total and a customer's revenue are summed in memory
 * after full invoices load, and revenue counts payments on invoices of any status. Counts,
 * existence checks and status counts run in the database. The class also derives the next
 * sequential invoice number and lists the installment numbers already billed for each run. Add,
 * update and delete only change tracking state, and the caller saves.
 */
using System.Globalization;
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Infrastructure.Data.Repositories;

/// <summary>
/// Invoices over the context. An invoice always loads with its line items and payments, since its
/// totals are computed from them.
/// </summary>
public class InvoiceRepository : IInvoiceRepository
{
    private readonly RenlaRaDbContext _context;

    public InvoiceRepository(RenlaRaDbContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Each access builds a new query. Every read that starts here loads both collections, so
    /// methods that need only counts or numbers query _context.Invoices directly.
    /// </summary>
    private IQueryable<Invoice> Full => _context.Invoices
        .Include(i => i.LineItems)
        .Include(i => i.Payments);

    /// <summary>
    /// When nothing matches, FirstOrDefaultAsync yields null. The ! only suppresses the nullable
    /// warning, so callers can still receive null.
    /// </summary>
    public async Task<Invoice> GetByIdAsync(InvoiceId id, CancellationToken cancellationToken = default)
        => (await Full.FirstOrDefaultAsync(i => i.Id == id, cancellationToken))!;

    /// <summary>
    /// Full already includes line items and payments, so this method and the next give the same
    /// result as GetByIdAsync.
    /// </summary>
    public Task<Invoice> GetByIdWithLineItemsAsync(InvoiceId id, CancellationToken cancellationToken = default)
        => GetByIdAsync(id, cancellationToken);

    public Task<Invoice> GetByIdWithPaymentsAsync(InvoiceId id, CancellationToken cancellationToken = default)
        => GetByIdAsync(id, cancellationToken);

    public async Task<Invoice> GetByInvoiceNumberAsync(string invoiceNumber, CancellationToken cancellationToken = default)
        => (await Full.FirstOrDefaultAsync(i => i.InvoiceNumber == invoiceNumber, cancellationToken))!;

    public async Task<IReadOnlyList<Invoice>> GetAllAsync(CancellationToken cancellationToken = default)
        => await Newest(Full).ToListAsync(cancellationToken);

    public async Task<IReadOnlyList<Invoice>> GetByStatusAsync(InvoiceStatus status, CancellationToken cancellationToken = default)
        => await Newest(Full.Where(i => i.Status == status)).ToListAsync(cancellationToken);

    public async Task<IReadOnlyList<Invoice>> GetByCustomerIdAsync(CustomerId customerId, CancellationToken cancellationToken = default)
        => await Newest(Full.Where(i => i.CustomerId == customerId)).ToListAsync(cancellationToken);

    /// <summary>
    /// Open, non-draft invoices whose due date has passed, oldest due first.
    /// </summary>
    public async Task<IReadOnlyList<Invoice>> GetOverdueAsync(CancellationToken cancellationToken = default)
    {
        // The due date is compared with the UTC date, so an invoice due yesterday is overdue and
        // one due today is not. Any status other than Draft, Paid or Cancelled counts as open.
        var today = DateTime.UtcNow.Date;
        return await Full
            .Where(i => i.Status != InvoiceStatus.Draft && i.Status != InvoiceStatus.Paid
                        && i.Status != InvoiceStatus.Cancelled && i.DueDate < today)
            .OrderBy(i => i.DueDate)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Both bounds are inclusive and are compared as full DateTime values.
    /// </summary>
    public async Task<IReadOnlyList<Invoice>> GetByDateRangeAsync(DateTime startDate, DateTime endDate, CancellationToken cancellationToken = default)
        => await Newest(Full.Where(i => i.IssueDate >= startDate && i.IssueDate <= endDate)).ToListAsync(cancellationToken);

    public Task<IReadOnlyList<Invoice>> GetDraftsAsync(CancellationToken cancellationToken = default)
        => GetByStatusAsync(InvoiceStatus.Draft, cancellationToken);

    /// <summary>
    /// Finalized invoices that are neither paid nor cancelled.
    /// </summary>
    public async Task<IReadOnlyList<Invoice>> GetUnpaidAsync(CancellationToken cancellationToken = default)
        => await Full
            .Where(i => i.Status != InvoiceStatus.Draft && i.Status != InvoiceStatus.Paid && i.Status != InvoiceStatus.Cancelled)
            .OrderBy(i => i.DueDate)
            .ToListAsync(cancellationToken);

    /// <summary>
    /// Matches the term in the invoice number, the customer reference or the notes, without regard
    /// to case.
    /// </summary>
    public async Task<IReadOnlyList<Invoice>> SearchAsync(string searchTerm, CancellationToken cancellationToken = default)
    {
        // A null searchTerm throws here. The term and each column are lowered, so the match
        // ignores case.
        var term = searchTerm.Trim().ToLower();
        return await Newest(Full.Where(i =>
                i.InvoiceNumber.ToLower().Contains(term) ||
                (i.CustomerReference != null && i.CustomerReference.ToLower().Contains(term)) ||
                (i.Notes != null && i.Notes.ToLower().Contains(term))))
            .ToListAsync(cancellationToken);
    }

    public async Task AddAsync(Invoice invoice, CancellationToken cancellationToken = default)
        => await _context.Invoices.AddAsync(invoice, cancellationToken);

    public Task UpdateAsync(Invoice invoice, CancellationToken cancellationToken = default)
    {
        if (_context.Entry(invoice).State == EntityState.Detached)
            _context.Invoices.Update(invoice);
        return Task.CompletedTask;
    }

    public Task DeleteAsync(Invoice invoice, CancellationToken cancellationToken = default)
    {
        _context.Invoices.Remove(invoice);
        return Task.CompletedTask;
    }

    public async Task<bool> ExistsAsync(InvoiceId id, CancellationToken cancellationToken = default)
        => await _context.Invoices.AnyAsync(i => i.Id == id, cancellationToken);

    public async Task<bool> InvoiceNumberExistsAsync(string invoiceNumber, InvoiceId? excludeId = null, CancellationToken cancellationToken = default)
    {
        var query = _context.Invoices.Where(i => i.InvoiceNumber == invoiceNumber);
        if (excludeId is not null)
            query = query.Where(i => i.Id != excludeId);
        return await query.AnyAsync(cancellationToken);
    }

    /// <summary>
    /// One past the highest number already issued under the prefix, four digits wide at least:
    /// with INV-0007 stored the next is INV-0008; with none it is INV-0001.
    /// </summary>
    public async Task<string> GetNextInvoiceNumberAsync(string prefix = "INV-", CancellationToken cancellationToken = default)
    {
        // Only invoice numbers that start with the prefix are fetched, as strings rather than
        // whole invoices.
        var numbers = await _context.Invoices
            .Where(i => i.InvoiceNumber.StartsWith(prefix))
            .Select(i => i.InvoiceNumber)
            .ToListAsync(cancellationToken);

        // The text after the prefix must be plain digits under NumberStyles.None. A sign, space or
        // letter makes TryParse fail, and that number counts as 0, so INV-0007 and INV-7A give 7
        // and 0. DefaultIfEmpty keeps Max from throwing when no numbers exist.
        var highest = numbers
            .Select(n => int.TryParse(n[prefix.Length..], NumberStyles.None, CultureInfo.InvariantCulture, out var v) ? v : 0)
            .DefaultIfEmpty(0)
            .Max();

        // D4 pads to at least four digits but never truncates, so INV-9999 is followed by
        // INV-10000.
        return $"{prefix}{(highest + 1).ToString("D4", CultureInfo.InvariantCulture)}";
    }

    public async Task<IDictionary<InvoiceStatus, int>> GetStatusCountsAsync(CancellationToken cancellationToken = default)
    {
        var rows = await _context.Invoices
            .GroupBy(i => i.Status)
            .Select(g => new { Status = g.Key, Count = g.Count() })
            .ToListAsync(cancellationToken);
        // A status with no invoices has no entry in the dictionary rather than an entry of zero.
        return rows.ToDictionary(r => r.Status, r => r.Count);
    }

    /// <summary>
    /// The amount still due across all unpaid invoices.
    /// </summary>
    public async Task<decimal> GetTotalUnpaidAmountAsync(CancellationToken cancellationToken = default)
        => (await GetUnpaidAsync(cancellationToken)).Sum(i => i.AmountDue.Amount);

    /// <summary>
    /// Counts the customer's invoices of every status, drafts and cancelled included.
    /// </summary>
    public async Task<int> GetCustomerInvoiceCountAsync(CustomerId customerId, CancellationToken cancellationToken = default)
        => await _context.Invoices.CountAsync(i => i.CustomerId == customerId, cancellationToken);

    /// <summary>
    /// What the customer has paid across all of their invoices.
    /// </summary>
    public async Task<decimal> GetCustomerTotalRevenueAsync(CustomerId customerId, CancellationToken cancellationToken = default)
        => (await GetByCustomerIdAsync(customerId, cancellationToken)).Sum(i => i.AmountPaid.Amount);

    /// <summary>
    /// Take applies after the Newest ordering, so the most recent count invoices are returned. A
    /// count of 0 returns none.
    /// </summary>
    public async Task<IReadOnlyList<Invoice>> GetRecentAsync(int count = 10, CancellationToken cancellationToken = default)
        => await Newest(Full).Take(count).ToListAsync(cancellationToken);

    /// <summary>
    /// Repeated ids return each invoice once, and no ordering is applied.
    /// </summary>
    public async Task<IReadOnlyList<Invoice>> GetByIdsAsync(IReadOnlyList<InvoiceId> ids, CancellationToken cancellationToken = default)
        => await Full.Where(i => ids.Contains(i.Id)).ToListAsync(cancellationToken);

    /// <summary>
    /// For each installment run, the installment numbers already billed on issued line items;
    /// a run with none billed maps to an empty list.
    /// </summary>
    public async Task<IReadOnlyDictionary<Guid, IReadOnlyList<int>>> GetBilledInstallmentNumbersAsync(
        IReadOnlyCollection<Guid> runIds, CancellationToken cancellationToken = default)
    {
        // Repeated run ids are removed first so that ToDictionary below does not throw on a
        // duplicate key.
        var idList = runIds.Distinct().ToList();
        // Only cancelled invoices are skipped, so line items on drafts count as billed. Items
        // lacking a run id or an installment number are ignored, and only those two values are
        // fetched.
        var rows = await _context.Invoices
            .Where(i => i.Status != InvoiceStatus.Cancelled)
            .SelectMany(i => i.LineItems)
            .Where(l => l.InstallmentRunId != null && idList.Contains(l.InstallmentRunId.Value) && l.InstallmentNumber != null)
            .Select(l => new { RunId = l.InstallmentRunId!.Value, Number = l.InstallmentNumber!.Value })
            .ToListAsync(cancellationToken);

        // Every requested run gets a key, with its numbers de-duplicated and sorted. A run billed
        // as 3, 1 and 3 maps to [1, 3], and an unbilled run maps to an empty list.
        return idList.ToDictionary(
            id => id,
            id => (IReadOnlyList<int>)rows.Where(r => r.RunId == id).Select(r => r.Number).Distinct().OrderBy(n => n).ToList());
    }

    /// <summary>
    /// InvoiceNumber breaks ties between invoices issued on the same date, so their order repeats
    /// across calls.
    /// </summary>
    private static IQueryable<Invoice> Newest(IQueryable<Invoice> query)
        => query.OrderByDescending(i => i.IssueDate).ThenByDescending(i => i.InvoiceNumber);
}
