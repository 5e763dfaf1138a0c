/*
 * Declares asynchronous storage for AmazonInvoice records, keyed by invoice ID, capture ID or
 * Amazon order ID, with item-description search and date-range and recent listings.
 */
namespace RenlaRa.Domain.Amazon;

public interface IAmazonInvoiceRepository
{
    Task<AmazonInvoice?> GetByIdAsync(AmazonInvoiceId id, CancellationToken cancellationToken = default);
    Task<AmazonInvoice?> GetByIdWithItemsAsync(AmazonInvoiceId id, CancellationToken cancellationToken = default);
    /// <summary>
    /// CaptureId is only set by AmazonInvoice.LinkToCapture, so an invoice is found by capture only
    /// after that link is made; the result is a single invoice or null.
    /// </summary>
    Task<AmazonInvoice?> GetByCaptureIdAsync(AmazonCaptureId captureId, CancellationToken cancellationToken = default);
    Task<AmazonInvoice?> GetByCaptureIdWithItemsAsync(AmazonCaptureId captureId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns a list because several invoices may share one order ID, as AmazonOrder holds its
    /// invoices 1:N.
    /// </summary>
    Task<IReadOnlyList<AmazonInvoice>> GetByOrderIdAsync(string orderId, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<AmazonInvoice>> GetAllAsync(CancellationToken cancellationToken = default);
    Task<IReadOnlyList<AmazonInvoice>> GetByDateRangeAsync(DateOnly startDate, DateOnly endDate, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<AmazonInvoice>> SearchByItemDescriptionAsync(string searchTerm, CancellationToken cancellationToken = default);
    Task AddAsync(AmazonInvoice invoice, CancellationToken cancellationToken = default);
    Task UpdateAsync(AmazonInvoice invoice, CancellationToken cancellationToken = default);
    Task DeleteAsync(AmazonInvoice invoice, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<AmazonInvoice>> GetRecentAsync(int count = 10, CancellationToken cancellationToken = default);
}
