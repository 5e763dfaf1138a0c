/*
 * Declares persistence for scheduled invoice sends: fetch by id, by invoice, by a batch of ids,
 * those due as of a date and those outstanding, plus add and update.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Invoicing;

public interface IScheduledInvoiceSendRepository
{
    Task<ScheduledInvoiceSend> GetByIdAsync(ScheduledInvoiceSendId id, CancellationToken cancellationToken = default);
    /// <summary>
    /// The asOf value is a DateOnly, so the date is compared by calendar day with no time of day.
    /// </summary>
    Task<IReadOnlyList<ScheduledInvoiceSend>> GetDueAsync(DateOnly asOf, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<ScheduledInvoiceSend>> GetOutstandingAsync(CancellationToken cancellationToken = default);
    Task<IReadOnlyList<ScheduledInvoiceSend>> GetByInvoiceIdAsync(InvoiceId invoiceId, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<ScheduledInvoiceSend>> GetByIdsAsync(IReadOnlyCollection<ScheduledInvoiceSendId> ids, CancellationToken cancellationToken = default);
    Task AddAsync(ScheduledInvoiceSend send, CancellationToken cancellationToken = default);
    Task UpdateAsync(ScheduledInvoiceSend send, CancellationToken cancellationToken = default);
}
