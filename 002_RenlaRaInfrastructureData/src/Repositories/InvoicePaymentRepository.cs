/*
 * Reads and stages changes to InvoicePayment rows through the RenlaRaDbContext given to the
 * constructor, using Entity Framework Core queries. Lookups filter by id, invoice, date range or
 * linked transaction or split ids, and most list results are ordered by PaymentDate. Add, Update
 * and Delete only record changes on the shared context, so nothing reaches the database until that
 * context's changes are saved. GetFilteredAsync builds one query from optional filters, then
 * counts it, totals it, sorts it and loads it.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Infrastructure.Data.Repositories;

public class InvoicePaymentRepository : IInvoicePaymentRepository
{
    private readonly RenlaRaDbContext _context;

    public InvoicePaymentRepository(RenlaRaDbContext context)
    {
        _context = context;
    }

    public async Task<InvoicePayment?> GetByIdAsync(InvoicePaymentId id, CancellationToken cancellationToken = default)
    {
        return await _context.InvoicePayments
            .FirstOrDefaultAsync(p => p.Id == id, cancellationToken);
    }

    public async Task<IReadOnlyList<InvoicePayment>> GetByInvoiceIdAsync(InvoiceId invoiceId, CancellationToken cancellationToken = default)
    {
        return await _context.InvoicePayments
            .Where(p => p.InvoiceId == invoiceId)
            .OrderByDescending(p => p.PaymentDate)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Both bounds are inclusive and compare full date-times, so an endDate at midnight leaves out
    /// payments made later that same day.
    /// </summary>
    public async Task<IReadOnlyList<InvoicePayment>> GetByDateRangeAsync(DateTime startDate, DateTime endDate, CancellationToken cancellationToken = default)
    {
        return await _context.InvoicePayments
            .Where(p => p.PaymentDate >= startDate && p.PaymentDate <= endDate)
            .OrderByDescending(p => p.PaymentDate)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Amount is a value holding its own decimal Amount, so the amounts are loaded first and summed
    /// in memory; an invoice with no payments gives 0.
    /// </summary>
    public async Task<decimal> GetTotalPaymentsForInvoiceAsync(InvoiceId invoiceId, CancellationToken cancellationToken = default)
    {
        var amounts = await _context.InvoicePayments
            .Where(p => p.InvoiceId == invoiceId)
            .Select(p => p.Amount)
            .ToListAsync(cancellationToken);

        return amounts.Sum(m => m.Amount);
    }

    public async Task AddAsync(InvoicePayment payment, CancellationToken cancellationToken = default)
    {
        await _context.InvoicePayments.AddAsync(payment, cancellationToken);
    }

    public async Task UpdateAsync(InvoicePayment payment, CancellationToken cancellationToken = default)
    {
        _context.InvoicePayments.Update(payment);
        // Update is synchronous and only marks the entity as modified; awaiting a completed task
        // keeps the async signature.
        await Task.CompletedTask;
    }

    public async Task DeleteAsync(InvoicePayment payment, CancellationToken cancellationToken = default)
    {
        _context.InvoicePayments.Remove(payment);
        await Task.CompletedTask;
    }

    public async Task<bool> ExistsAsync(InvoicePaymentId id, CancellationToken cancellationToken = default)
    {
        return await _context.InvoicePayments.AnyAsync(p => p.Id == id, cancellationToken);
    }

    /// <summary>
    /// count caps the rows returned, newest PaymentDate first, so the default of 10 yields at most
    /// ten payments.
    /// </summary>
    public async Task<IReadOnlyList<InvoicePayment>> GetRecentAsync(int count = 10, CancellationToken cancellationToken = default)
    {
        return await _context.InvoicePayments
            .OrderByDescending(p => p.PaymentDate)
            .Take(count)
            .ToListAsync(cancellationToken);
    }

    public async Task<(IReadOnlyList<InvoicePayment>, int, decimal)> GetFilteredAsync(
        DateTime? startDate,
        DateTime? endDate,
        InvoiceId? invoiceId,
        RenlaRa.Domain.Billing.PaymentMethod? method,
        bool? linkedOnly,
        string sortBy,
        bool sortDescending,
        CancellationToken cancellationToken = default)
    {
        var query = _context.InvoicePayments.AsQueryable();

        if (startDate.HasValue)
            query = query.Where(p => p.PaymentDate >= startDate.Value);

        if (endDate.HasValue)
            query = query.Where(p => p.PaymentDate <= endDate.Value);

        if (invoiceId is not null)
            query = query.Where(p => p.InvoiceId == invoiceId);

        if (method.HasValue)
            query = query.Where(p => p.Method == method.Value);

        // A null linkedOnly adds no filter; true keeps payments with a LinkedTransactionId, and
        // false keeps only those without one.
        if (linkedOnly == true)
            query = query.Where(p => p.LinkedTransactionId != null);
        else if (linkedOnly == false)
            query = query.Where(p => p.LinkedTransactionId == null);

        // No Skip or Take is applied later, so totalCount equals the number of items returned; it
        // is counted before sorting because ordering does not change it.
        var totalCount = await query.CountAsync(cancellationToken);

        decimal totalAmount = 0;
        // When nothing matches, the second query is skipped and the total stays 0.
        if (totalCount > 0)
        {
            var amounts = await query.Select(p => p.Amount).ToListAsync(cancellationToken);
            totalAmount = amounts.Sum(m => m.Amount);
        }

        // sortBy is matched exactly and case-sensitively, so "amount" or any unknown value falls
        // back to sorting by PaymentDate.
        query = sortBy switch
        {
            "Amount" => sortDescending
                ? query.OrderByDescending(p => p.Amount)
                : query.OrderBy(p => p.Amount),
            "Method" => sortDescending
                ? query.OrderByDescending(p => p.Method)
                : query.OrderBy(p => p.Method),
            _ => sortDescending
                ? query.OrderByDescending(p => p.PaymentDate)
                : query.OrderBy(p => p.PaymentDate)
        };

        var items = await query.ToListAsync(cancellationToken);
        return (items, totalCount, totalAmount);
    }

    public async Task<IReadOnlyList<InvoicePayment>> GetByLinkedTransactionIdsAsync(
        IReadOnlyList<TransactionId> transactionIds,
        CancellationToken cancellationToken = default)
    {
        // An empty id list returns an empty array without querying the database.
        if (transactionIds.Count == 0)
            return Array.Empty<InvoicePayment>();

        return await _context.InvoicePayments
            .Where(p => transactionIds.Contains(p.LinkedTransactionId))
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<InvoicePayment>> GetByInvoiceIdsAsync(
        IReadOnlyList<InvoiceId> invoiceIds,
        CancellationToken cancellationToken = default)
    {
        if (invoiceIds.Count == 0)
            return Array.Empty<InvoicePayment>();

        // Unlike the other list lookups, these payments come back oldest first.
        return await _context.InvoicePayments
            .Where(p => invoiceIds.Contains(p.InvoiceId))
            .OrderBy(p => p.PaymentDate)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<InvoicePayment>> GetByLinkedSplitIdsAsync(
        IReadOnlyList<SplitId> splitIds,
        CancellationToken cancellationToken = default)
    {
        if (splitIds.Count == 0)
            return Array.Empty<InvoicePayment>();

        // Payments whose LinkedSplitId is not among splitIds are left out, including those with no
        // linked split.
        return await _context.InvoicePayments
            .Where(p => splitIds.Contains(p.LinkedSplitId))
            .ToListAsync(cancellationToken);
    }
}
