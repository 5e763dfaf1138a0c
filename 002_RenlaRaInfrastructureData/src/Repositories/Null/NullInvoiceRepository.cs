/*
 * Satisfies the invoice repository contract without any storage: lookups return null, lists come
 * back as the shared empty array, totals and counts are zero, existence checks are false, and
 * AddAsync, UpdateAsync and DeleteAsync return an already completed task. Because nothing is
 * stored, a saved invoice cannot be read back and every call sees the same empty state. Only
 * GetNextInvoiceNumberAsync and GetBilledInstallmentNumbersAsync build a non-empty result from
 * their arguments.
 */
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Infrastructure.Data.Repositories.Null;

/// <summary>
/// Null implementation of IInvoiceRepository for when database is not configured
/// </summary>
public class NullInvoiceRepository : IInvoiceRepository
{
    public Task<Invoice?> GetByIdAsync(InvoiceId id, CancellationToken cancellationToken = default)
    {
        return Task.FromResult<Invoice?>(null);
    }

    public Task<Invoice?> GetByIdWithLineItemsAsync(InvoiceId id, CancellationToken cancellationToken = default)
    {
        return Task.FromResult<Invoice?>(null);
    }

    public Task<Invoice?> GetByIdWithPaymentsAsync(InvoiceId id, CancellationToken cancellationToken = default)
    {
        return Task.FromResult<Invoice?>(null);
    }

    public Task<Invoice?> GetByInvoiceNumberAsync(string invoiceNumber, CancellationToken cancellationToken = default)
    {
        return Task.FromResult<Invoice?>(null);
    }

    public Task<IReadOnlyList<Invoice>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        return Task.FromResult<IReadOnlyList<Invoice>>(Array.Empty<Invoice>());
    }

    public Task<IReadOnlyList<Invoice>> GetByStatusAsync(InvoiceStatus status, CancellationToken cancellationToken = default)
    {
        return Task.FromResult<IReadOnlyList<Invoice>>(Array.Empty<Invoice>());
    }

    public Task<IReadOnlyList<Invoice>> GetByCustomerIdAsync(CustomerId customerId, CancellationToken cancellationToken = default)
    {
        return Task.FromResult<IReadOnlyList<Invoice>>(Array.Empty<Invoice>());
    }

    public Task<IReadOnlyList<Invoice>> GetOverdueAsync(CancellationToken cancellationToken = default)
    {
        return Task.FromResult<IReadOnlyList<Invoice>>(Array.Empty<Invoice>());
    }

    public Task<IReadOnlyList<Invoice>> GetByDateRangeAsync(DateTime startDate, DateTime endDate, CancellationToken cancellationToken = default)
    {
        return Task.FromResult<IReadOnlyList<Invoice>>(Array.Empty<Invoice>());
    }

    public Task<IReadOnlyList<Invoice>> GetDraftsAsync(CancellationToken cancellationToken = default)
    {
        return Task.FromResult<IReadOnlyList<Invoice>>(Array.Empty<Invoice>());
    }

    public Task<IReadOnlyList<Invoice>> GetUnpaidAsync(CancellationToken cancellationToken = default)
    {
        return Task.FromResult<IReadOnlyList<Invoice>>(Array.Empty<Invoice>());
    }

    public Task<IReadOnlyList<Invoice>> SearchAsync(string searchTerm, CancellationToken cancellationToken = default)
    {
        return Task.FromResult<IReadOnlyList<Invoice>>(Array.Empty<Invoice>());
    }

    public Task AddAsync(Invoice invoice, CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }

    public Task UpdateAsync(Invoice invoice, CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }

    public Task DeleteAsync(Invoice invoice, CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }

    public Task<bool> ExistsAsync(InvoiceId id, CancellationToken cancellationToken = default)
    {
        return Task.FromResult(false);
    }

    /// <summary>
    /// Always false regardless of excludeId, so an invoice-number uniqueness check never rejects a
    /// number, including the repeated one that GetNextInvoiceNumberAsync hands out.
    /// </summary>
    public Task<bool> InvoiceNumberExistsAsync(string invoiceNumber, InvoiceId? excludeId = null, CancellationToken cancellationToken = default)
    {
        return Task.FromResult(false);
    }

    /// <summary>
    /// The numeric part is fixed rather than derived from stored invoices: with the default prefix
    /// the result is "INV-0001", with "Q-" it is "Q-0001", and every call returns that same value.
    /// </summary>
    public Task<string> GetNextInvoiceNumberAsync(string prefix = "INV-", CancellationToken cancellationToken = default)
    {
        return Task.FromResult($"{prefix}0001");
    }

    /// <summary>
    /// A new, empty, mutable dictionary on each call; it has no entry for any InvoiceStatus, so
    /// callers need to treat a missing status as a count of zero.
    /// </summary>
    public Task<IDictionary<InvoiceStatus, int>> GetStatusCountsAsync(CancellationToken cancellationToken = default)
    {
        return Task.FromResult<IDictionary<InvoiceStatus, int>>(new Dictionary<InvoiceStatus, int>());
    }

    public Task<decimal> GetTotalUnpaidAmountAsync(CancellationToken cancellationToken = default)
    {
        return Task.FromResult(0m);
    }

    public Task<int> GetCustomerInvoiceCountAsync(CustomerId customerId, CancellationToken cancellationToken = default)
    {
        return Task.FromResult(0);
    }

    public Task<decimal> GetCustomerTotalRevenueAsync(CustomerId customerId, CancellationToken cancellationToken = default)
    {
        return Task.FromResult(0m);
    }

    /// <summary>
    /// The count argument is not used; the result is empty for any value.
    /// </summary>
    public Task<IReadOnlyList<Invoice>> GetRecentAsync(int count = 10, CancellationToken cancellationToken = default)
    {
        return Task.FromResult<IReadOnlyList<Invoice>>(Array.Empty<Invoice>());
    }

    /// <summary>
    /// Returns empty even when ids is non-empty, so callers cannot assume one result per requested
    /// id.
    /// </summary>
    public Task<IReadOnlyList<Invoice>> GetByIdsAsync(IReadOnlyList<InvoiceId> ids, CancellationToken cancellationToken = default)
    {
        return Task.FromResult<IReadOnlyList<Invoice>>(Array.Empty<Invoice>());
    }

    public Task<IReadOnlyDictionary<Guid, IReadOnlyList<int>>> GetBilledInstallmentNumbersAsync(
        IReadOnlyCollection<Guid> runIds, CancellationToken cancellationToken = default)
    {
        // Unlike the other queries, the result has one key per distinct run id, each mapped to an
        // empty list, so callers can index it by any id they passed. Distinct runs first because
        // ToDictionary throws on a repeated key: for runIds {a, b, a} the result is {a: [], b:
        // []}. An empty collection yields an empty dictionary, and a null one makes Distinct throw
        // ArgumentNullException.
        return Task.FromResult<IReadOnlyDictionary<Guid, IReadOnlyList<int>>>(
            runIds.Distinct().ToDictionary(id => id, _ => (IReadOnlyList<int>)Array.Empty<int>()));
    }
}
