namespace RenlaRa.Application.Common.Interfaces;

/// <summary>
/// Specialized email service for invoice delivery with PDF attachments.
/// </summary>
public interface IInvoiceEmailService
{
    /// <param name="recipientEmail">Recipient email address</param>
    /// <param name="ccEmail">Optional CC email address</param>
    /// <param name="bccEmail">Optional BCC email address</param>
    /// <param name="invoiceNumber">Invoice number for subject line</param>
    /// <param name="htmlBody">HTML email body</param>
    /// <param name="pdfBytes">PDF attachment content</param>
    /// <param name="cancellationToken">Cancellation token</param>
    Task SendInvoiceEmailAsync(
        string recipientEmail,
        string? ccEmail,
        string? bccEmail,
        string invoiceNumber,
        string htmlBody,
        byte[] pdfBytes,
        CancellationToken cancellationToken = default);
}
