/*
 * Sends one invoice email. It builds the subject and an optional PDF attachment from the invoice
 * number, then passes everything to the injected IEmailService, with the CC and BCC strings
 * unchanged. A send failure propagates to the caller, so the success log line is written only
 * after the send completes.
 */
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;

namespace RenlaRa.Infrastructure.Data.Services.Email;

public class InvoiceEmailService : IInvoiceEmailService
{
    private readonly IEmailService _emailService;
    private readonly IEmailConfigurationProvider _config;
    private readonly ILogger<InvoiceEmailService> _logger;

    public InvoiceEmailService(
        IEmailService emailService,
        IEmailConfigurationProvider config,
        ILogger<InvoiceEmailService> logger)
    {
        _emailService = emailService;
        _config = config;
        _logger = logger;
    }

    public async Task SendInvoiceEmailAsync(
        string recipientEmail,
        string? ccEmail,
        string? bccEmail,
        string invoiceNumber,
        string htmlBody,
        byte[] pdfBytes,
        CancellationToken cancellationToken = default)
    {
        // With invoice number 1042 and sender name Shop, the subject is "Invoice #1042 from Shop"
        // and the attachment is named "Invoice-1042.pdf".
        var subject = $"Invoice #{invoiceNumber} from {_config.FromName}";

        // An empty PDF produces no attachment list at all rather than an empty file.
        var attachments = pdfBytes.Length > 0
            ? new[] { new EmailAttachment($"Invoice-{invoiceNumber}.pdf", pdfBytes, "application/pdf") }
            : null;

        _logger.LogInformation("Sending invoice email for #{InvoiceNumber} to {Recipient}", invoiceNumber, recipientEmail);

        await _emailService.SendAsync(recipientEmail, subject, htmlBody, ccEmail, bccEmail, attachments, cancellationToken);

        _logger.LogInformation("Invoice email sent successfully for #{InvoiceNumber}", invoiceNumber);
    }
}
