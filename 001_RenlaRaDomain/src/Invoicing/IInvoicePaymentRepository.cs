/*
 * Declares persistence for payments recorded against invoices: single and per-invoice lookups,
 * date-range and filtered listings, a per-invoice total, and add, update and delete. Batch lookups
 * take lists of invoice, transaction or split ids, so payments for many records can be loaded in
 * one call.
 */
using RenlaRa.Domain.Billing;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Invoicing;

public interface IInvoicePaymentRepository
{
    Task<InvoicePayment> GetByIdAsync(InvoicePaymentId id, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<InvoicePayment>> GetByInvoiceIdAsync(InvoiceId invoiceId, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<InvoicePayment>> GetByDateRangeAsync(DateTime startDate, DateTime endDate, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns a decimal sum for the invoice rather than the payment records themselves.
    /// </summary>
    Task<decimal> GetTotalPaymentsForInvoiceAsync(InvoiceId invoiceId, CancellationToken cancellationToken = default);
    Task AddAsync(InvoicePayment payment, CancellationToken cancellationToken = default);
    Task UpdateAsync(InvoicePayment payment, CancellationToken cancellationToken = default);
    Task DeleteAsync(InvoicePayment payment, CancellationToken cancellationToken = default);
    Task<bool> ExistsAsync(InvoicePaymentId id, CancellationToken cancellationToken = default);
    /// <summary>
    /// The count defaults to 10 here, unlike the activity repository's default of 50.
    /// </summary>
    Task<IReadOnlyList<InvoicePayment>> GetRecentAsync(int count = 10, CancellationToken cancellationToken = default);
    /// <summary>
    /// The returned tuple holds the matching payments, an int and a decimal; every filter is
    /// nullable, sortBy names the sort key and sortDescending picks the direction.
    /// </summary>
    Task<(IReadOnlyList<InvoicePayment>, int, decimal)> GetFilteredAsync(DateTime? startDate, DateTime? endDate, InvoiceId? invoiceId, PaymentMethod? method, bool? linkedOnly, string? sortBy, bool sortDescending, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<InvoicePayment>> GetByLinkedTransactionIdsAsync(IReadOnlyList<TransactionId> transactionIds, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<InvoicePayment>> GetByInvoiceIdsAsync(IReadOnlyList<InvoiceId> invoiceIds, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<InvoicePayment>> GetByLinkedSplitIdsAsync(IReadOnlyList<SplitId> splitIds, CancellationToken cancellationToken = default);
}
