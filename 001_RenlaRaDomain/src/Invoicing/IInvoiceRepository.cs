/*
 * Declares storage and query operations for invoices: lookups by id (with line-item and payment
 * variants), by number, status, customer and date range, plus add, update, delete and aggregate
 * figures such as status counts and the unpaid total. Two helpers support numbering:
 * GetNextInvoiceNumberAsync produces a number for a prefix, and InvoiceNumberExistsAsync checks
 * uniqueness while able to exclude one invoice, so an invoice being edited does not collide with
 * itself.
 */
using RenlaRa.Domain.Customers;

namespace RenlaRa.Domain.Invoicing;

public interface IInvoiceRepository
{
    Task<Invoice> GetByIdAsync(InvoiceId id, CancellationToken cancellationToken = default);
    Task<Invoice> GetByIdWithLineItemsAsync(InvoiceId id, CancellationToken cancellationToken = default);
    Task<Invoice> GetByIdWithPaymentsAsync(InvoiceId id, CancellationToken cancellationToken = default);
    Task<Invoice> GetByInvoiceNumberAsync(string invoiceNumber, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<Invoice>> GetAllAsync(CancellationToken cancellationToken = default);
    Task<IReadOnlyList<Invoice>> GetByStatusAsync(InvoiceStatus status, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<Invoice>> GetByCustomerIdAsync(CustomerId customerId, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<Invoice>> GetOverdueAsync(CancellationToken cancellationToken = default);
    Task<IReadOnlyList<Invoice>> GetByDateRangeAsync(DateTime startDate, DateTime endDate, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<Invoice>> GetDraftsAsync(CancellationToken cancellationToken = default);
    Task<IReadOnlyList<Invoice>> GetUnpaidAsync(CancellationToken cancellationToken = default);
    Task<IReadOnlyList<Invoice>> SearchAsync(string searchTerm, CancellationToken cancellationToken = default);
    Task AddAsync(Invoice invoice, CancellationToken cancellationToken = default);
    Task UpdateAsync(Invoice invoice, CancellationToken cancellationToken = default);
    Task DeleteAsync(Invoice invoice, CancellationToken cancellationToken = default);
    Task<bool> ExistsAsync(InvoiceId id, CancellationToken cancellationToken = default);
    Task<bool> InvoiceNumberExistsAsync(string invoiceNumber, InvoiceId? excludeId = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// The prefix defaults to "INV-" when none is supplied.
    /// </summary>
    Task<string> GetNextInvoiceNumberAsync(string prefix = "INV-", CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns a count for each InvoiceStatus as a dictionary keyed by status.
    /// </summary>
    Task<IDictionary<InvoiceStatus, int>> GetStatusCountsAsync(CancellationToken cancellationToken = default);
    Task<decimal> GetTotalUnpaidAmountAsync(CancellationToken cancellationToken = default);
    Task<int> GetCustomerInvoiceCountAsync(CustomerId customerId, CancellationToken cancellationToken = default);
    Task<decimal> GetCustomerTotalRevenueAsync(CustomerId customerId, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<Invoice>> GetRecentAsync(int count = 10, CancellationToken cancellationToken = default);
    /// <summary>
    /// Batch lookup that takes a list of invoice ids in one call.
    /// </summary>
    Task<IReadOnlyList<Invoice>> GetByIdsAsync(IReadOnlyList<InvoiceId> ids, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes a collection of Guid run ids and returns a dictionary mapping each Guid key to a
    /// read-only list of int installment numbers, so many runs are looked up at once.
    /// </summary>
    Task<IReadOnlyDictionary<Guid, IReadOnlyList<int>>> GetBilledInstallmentNumbersAsync(IReadOnlyCollection<Guid> runIds, CancellationToken cancellationToken = default);
}
