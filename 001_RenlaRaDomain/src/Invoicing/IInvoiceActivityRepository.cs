/*
 * Declares storage operations for invoice activity records: fetch one by id, list those of an
 * invoice (optionally narrowed to one activity type), append new ones, and list the most recent;
 * no update or delete is declared.
 */
namespace RenlaRa.Domain.Invoicing;

public interface IInvoiceActivityRepository
{
    Task<InvoiceActivity> GetByIdAsync(InvoiceActivityId id, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<InvoiceActivity>> GetByInvoiceIdAsync(InvoiceId invoiceId, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<InvoiceActivity>> GetByInvoiceIdAndTypeAsync(InvoiceId invoiceId, InvoiceActivityType activityType, CancellationToken cancellationToken = default);
    Task AddAsync(InvoiceActivity activity, CancellationToken cancellationToken = default);
    /// <summary>
    /// The count defaults to 50 when the caller passes none.
    /// </summary>
    Task<IReadOnlyList<InvoiceActivity>> GetRecentAsync(int count = 50, CancellationToken cancellationToken = default);
}
