/*
 * Declares persistence for recurring invoices: lookups by id (with a variant that includes
 * generated invoices), by status, customer or search term, status counts, and add, update and
 * delete. Two queries take dates: GetReadyToGenerateAsync takes a single as-of date, while
 * GetDueInRangeAsync takes a start and an end date.
 */
using RenlaRa.Domain.Customers;

namespace RenlaRa.Domain.Invoicing;

public interface IRecurringInvoiceRepository
{
    Task<RecurringInvoice> GetByIdAsync(RecurringInvoiceId id, CancellationToken cancellationToken = default);
    Task<RecurringInvoice> GetByIdWithGeneratedInvoicesAsync(RecurringInvoiceId id, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<RecurringInvoice>> GetAllAsync(CancellationToken cancellationToken = default);
    Task<IReadOnlyList<RecurringInvoice>> GetActiveAsync(CancellationToken cancellationToken = default);
    Task<IReadOnlyList<RecurringInvoice>> GetPausedAsync(CancellationToken cancellationToken = default);
    Task<IReadOnlyList<RecurringInvoice>> GetByStatusAsync(RecurringInvoiceStatus status, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<RecurringInvoice>> GetByCustomerIdAsync(CustomerId customerId, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<RecurringInvoice>> GetReadyToGenerateAsync(DateOnly asOfDate, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<RecurringInvoice>> GetDueInRangeAsync(DateOnly startDate, DateOnly endDate, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<RecurringInvoice>> SearchAsync(string searchTerm, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns a concrete Dictionary keyed by status, whereas the invoice repository's status
    /// counts come back as an IDictionary.
    /// </summary>
    Task<Dictionary<RecurringInvoiceStatus, int>> GetStatusCountsAsync(CancellationToken cancellationToken = default);
    Task AddAsync(RecurringInvoice recurringInvoice, CancellationToken cancellationToken = default);
    Task UpdateAsync(RecurringInvoice recurringInvoice, CancellationToken cancellationToken = default);
    Task DeleteAsync(RecurringInvoice recurringInvoice, CancellationToken cancellationToken = default);
}
