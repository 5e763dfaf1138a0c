namespace RenlaRa.Application.Common.Interfaces;

/// <summary>
/// Service for generating PDF documents from invoices.
/// </summary>
public interface IInvoicePdfService
{
    /// <summary>
    /// Generates a PDF document for the specified invoice.
    /// </summary>
    /// <param name="invoiceId">The invoice ID to generate PDF for.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>PDF file content as a byte array.</returns>
    Task<byte[]> GenerateInvoicePdfAsync(Guid invoiceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Saves an invoice PDF to the specified file path.
    /// </summary>
    /// <param name="invoiceId">The invoice ID to generate PDF for.</param>
    /// <param name="filePath">The file path to save the PDF.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task SaveInvoicePdfAsync(Guid invoiceId, string filePath, CancellationToken cancellationToken = default);
}
