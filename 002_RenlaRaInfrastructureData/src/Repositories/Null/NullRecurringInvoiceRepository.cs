/*
 * Implements IRecurringInvoiceRepository without a backing store. Single lookups give null and
 * list queries give an empty read-only list. GetStatusCountsAsync gives an empty dictionary, and
 * add, update and delete complete without effect. No invoice is retained, so a recurring invoice
 * passed to AddAsync never shows up in the active, paused, due or ready-to-generate queries.
 * Callers receive the same answers as for an empty schedule.
 */
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Infrastructure.Data.Repositories.Null;

public class NullRecurringInvoiceRepository : IRecurringInvoiceRepository
{
    public Task<RecurringInvoice?> GetByIdAsync(RecurringInvoiceId id, CancellationToken cancellationToken = default) => Task.FromResult<RecurringInvoice?>(null);
    /// <summary>
    /// Null for any id, so there is no invoice and no generated-invoice list to load.
    /// </summary>
    public Task<RecurringInvoice?> GetByIdWithGeneratedInvoicesAsync(RecurringInvoiceId id, CancellationToken cancellationToken = default) => Task.FromResult<RecurringInvoice?>(null);
    public Task<IReadOnlyList<RecurringInvoice>> GetAllAsync(CancellationToken cancellationToken = default) => Task.FromResult<IReadOnlyList<RecurringInvoice>>([]);
    public Task<IReadOnlyList<RecurringInvoice>> GetActiveAsync(CancellationToken cancellationToken = default) => Task.FromResult<IReadOnlyList<RecurringInvoice>>([]);
    public Task<IReadOnlyList<RecurringInvoice>> GetPausedAsync(CancellationToken cancellationToken = default) => Task.FromResult<IReadOnlyList<RecurringInvoice>>([]);
    public Task<IReadOnlyList<RecurringInvoice>> GetByStatusAsync(RecurringInvoiceStatus status, CancellationToken cancellationToken = default) => Task.FromResult<IReadOnlyList<RecurringInvoice>>([]);
    public Task<IReadOnlyList<RecurringInvoice>> GetByCustomerIdAsync(CustomerId customerId, CancellationToken cancellationToken = default) => Task.FromResult<IReadOnlyList<RecurringInvoice>>([]);
    /// <summary>
    /// Empty for every asOfDate, so a caller iterating the result generates no invoices.
    /// </summary>
    public Task<IReadOnlyList<RecurringInvoice>> GetReadyToGenerateAsync(DateOnly asOfDate, CancellationToken cancellationToken = default) => Task.FromResult<IReadOnlyList<RecurringInvoice>>([]);
    /// <summary>
    /// startDate and endDate are not compared, and a range where start follows end gives the same
    /// empty list.
    /// </summary>
    public Task<IReadOnlyList<RecurringInvoice>> GetDueInRangeAsync(DateOnly startDate, DateOnly endDate, CancellationToken cancellationToken = default) => Task.FromResult<IReadOnlyList<RecurringInvoice>>([]);
    /// <summary>
    /// searchTerm is not read, so null, empty or any text give an empty list.
    /// </summary>
    public Task<IReadOnlyList<RecurringInvoice>> SearchAsync(string searchTerm, CancellationToken cancellationToken = default) => Task.FromResult<IReadOnlyList<RecurringInvoice>>([]);
    /// <summary>
    /// A new empty dictionary is created per call. No status has a key, so indexing by any status
    /// throws KeyNotFoundException, and changes a caller makes to it do not carry over to later
    /// calls.
    /// </summary>
    public Task<Dictionary<RecurringInvoiceStatus, int>> GetStatusCountsAsync(CancellationToken cancellationToken = default) => Task.FromResult<Dictionary<RecurringInvoiceStatus, int>>(new Dictionary<RecurringInvoiceStatus, int>());
    public Task AddAsync(RecurringInvoice recurringInvoice, CancellationToken cancellationToken = default) => Task.CompletedTask;
    public Task UpdateAsync(RecurringInvoice recurringInvoice, CancellationToken cancellationToken = default) => Task.CompletedTask;
    public Task DeleteAsync(RecurringInvoice recurringInvoice, CancellationToken cancellationToken = default) => Task.CompletedTask;
}
