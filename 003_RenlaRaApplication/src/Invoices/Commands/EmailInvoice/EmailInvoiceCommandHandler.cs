/*
 * Emails an invoice as a PDF attachment with a short HTML body, then records the send. Handle
 * loads the invoice with its line items, checks the sender settings, recipient and line items,
 * generates the PDF, sends one email, marks the invoice sent when it has no sent date and is not
 * cancelled, logs an activity, cancels queued scheduled sends and saves once. BuildHtmlEmailBody
 * HTML-encodes each interpolated value through E.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Invoicing;
namespace RenlaRa.Application.Invoices.Commands.EmailInvoice;
public class EmailInvoiceCommandHandler : IRequestHandler<EmailInvoiceCommand, bool>
{
    private readonly IInvoiceRepository _invoiceRepository;
    private readonly IInvoiceActivityRepository _activityRepository;
    private readonly IInvoicePdfService _pdfService;
    private readonly IInvoiceEmailService _emailService;
    private readonly IEmailConfigurationProvider _emailConfig;
    /// <summary>
    /// When no scheduled-send repository is injected, cancelling queued deliveries is skipped and
    /// the rest of Handle runs unchanged.
    /// </summary>
    private readonly IScheduledInvoiceSendRepository? _scheduledSendRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<EmailInvoiceCommandHandler> _logger;
    /// <summary>
    /// The scheduled-send repository comes last and defaults to null, so the handler can be built
    /// without it.
    /// </summary>
    public EmailInvoiceCommandHandler(
        IInvoiceRepository invoiceRepository,
        IInvoiceActivityRepository activityRepository,
        IInvoicePdfService pdfService,
        IInvoiceEmailService emailService,
        IEmailConfigurationProvider emailConfig,
        IUnitOfWork unitOfWork,
        ILogger<EmailInvoiceCommandHandler> logger,
        IScheduledInvoiceSendRepository? scheduledSendRepository = null)
    {
        _scheduledSendRepository = scheduledSendRepository;
        _invoiceRepository = invoiceRepository;
        _activityRepository = activityRepository;
        _pdfService = pdfService;
        _emailService = emailService;
        _emailConfig = emailConfig;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }
    public async Task<bool> Handle(EmailInvoiceCommand command, CancellationToken cancellationToken)
    {
        // 1. Find invoice
        var invoice = await _invoiceRepository.GetByIdWithLineItemsAsync(
            new InvoiceId(command.InvoiceId), cancellationToken);
        // The lookup runs before the settings checks, so a missing invoice reports NotFound even
        // when email settings are also absent.
        if (invoice is null)
        {
            throw new NotFoundException("Invoice", command.InvoiceId);
        }
        // 2. Validate email credentials are configured BEFORE doing any work
        if (string.IsNullOrWhiteSpace(_emailConfig.SmtpPassword))
        {
            // Checks run in the order password, sender address, host, recipient, and only the
            // first missing value is reported.
            throw new ValidationException(
                nameof(_emailConfig.SmtpPassword),
                "SMTP password is required. Configure it in Settings > Email.");
        }
        if (string.IsNullOrWhiteSpace(_emailConfig.FromEmail))
        {
            throw new ValidationException(
                nameof(_emailConfig.FromEmail),
                "Sender email address is required. Configure it in Settings > Email.");
        }
        if (string.IsNullOrWhiteSpace(_emailConfig.SmtpHost))
        {
            throw new ValidationException(
                nameof(_emailConfig.SmtpHost),
                "SMTP host is required. Configure it in Settings > Email.");
        }
        // Null, empty or whitespace-only recipients are rejected; CC and BCC are not checked here
        // and are passed on as given.
        if (string.IsNullOrWhiteSpace(command.RecipientEmail))
        {
            throw new ValidationException(
                nameof(command.RecipientEmail),
                "Recipient email address is required.");
        }
        // 3. Validate invoice has line items
        if (invoice.LineItems.Count == 0)
        {
            // Rejected before the PDF is generated or anything is sent.
            throw new ValidationException(
                nameof(invoice.LineItems),
                "Cannot email an invoice with no line items.");
        }
        // Logged before the PDF is built, so this entry appears even when generation or sending
        // later throws.
        _logger.LogInformation(
            "Sending invoice {InvoiceNumber} to {RecipientEmail}",
            invoice.InvoiceNumber, command.RecipientEmail);
        // 4. Generate PDF
        var pdfBytes = await _pdfService.GenerateInvoicePdfAsync(
            command.InvoiceId, cancellationToken);
        // 5. Build email body
        var companyName = _emailConfig.FromName;
        // FromName becomes the header text; a null name renders as an empty heading because E maps
        // null to an empty string.
        var htmlBody = BuildHtmlEmailBody(invoice, companyName);
        // 6. Send email (single attempt — no retry)
        await _emailService.SendInvoiceEmailAsync(
            recipientEmail: command.RecipientEmail,
            ccEmail: command.CcEmail,
            bccEmail: command.BccEmail,
            invoiceNumber: invoice.InvoiceNumber,
            htmlBody: htmlBody,
            pdfBytes: pdfBytes,
            cancellationToken: cancellationToken);
        // Reached only when SendInvoiceEmailAsync returns without throwing; a send failure
        // propagates, and no status change, activity or cancellation is saved.
        _logger.LogInformation(
            "Invoice {InvoiceNumber} email sent successfully to {RecipientEmail}",
            invoice.InvoiceNumber, command.RecipientEmail);
        // 7. Mark invoice as sent if not already
        if (invoice.SentDate is null && invoice.Status != InvoiceStatus.Cancelled)
        {
            // MarkAsSent is skipped when SentDate is already set or the invoice is cancelled, so a
            // resend leaves the existing sent state alone and a cancelled invoice can be emailed
            // without a status change.
            invoice.MarkAsSent(command.RecipientEmail);
            await _invoiceRepository.UpdateAsync(invoice, cancellationToken);
        }
        // 8. Record activity log
        var emailActivity = InvoiceActivity.RecordSent(invoice.Id, command.RecipientEmail);
        // A sent activity is recorded on every successful send, resends included.
        await _activityRepository.AddAsync(emailActivity, cancellationToken);
        // 9. Cancel any pending deliveries — the user already handled this invoice
        await CancelQueuedDeliveriesAsync(invoice.Id, cancellationToken);
        // 10. Save changes
        await _unitOfWork.SaveChangesAsync(cancellationToken);
        // The email is already delivered when SaveChangesAsync runs; if the save throws, the
        // message has gone out but the sent status and activity are not stored. True is returned
        // only after the save completes.
        return true;
    }
    /// <summary>
    /// Cancels this invoice's Pending and Failed scheduled sends so a queued delivery does not
    /// email it again. Any exception is logged as a warning and swallowed, so a problem here never
    /// fails the manual send; cancellations staged before the exception may still be saved by the
    /// later SaveChangesAsync.
    /// </summary>
    private async Task CancelQueuedDeliveriesAsync(InvoiceId invoiceId, CancellationToken cancellationToken)
    {
        if (_scheduledSendRepository is null) return;
        try
        {
            var sends = await _scheduledSendRepository.GetByInvoiceIdAsync(invoiceId, cancellationToken);
            // Only Pending and Failed (still retried) sends are cancelled; sends in any other status are left as
            // they are.
            foreach (var send in sends.Where(s =>
                s.Status == ScheduledInvoiceSendStatus.Pending ||
                s.Status == ScheduledInvoiceSendStatus.Failed))
            {
                send.Cancel();
                await _scheduledSendRepository.UpdateAsync(send, cancellationToken);
                _logger.LogInformation("Cancelled queued delivery {SendId} — invoice {InvoiceNumber} was emailed manually",
                    send.Id.Value, invoiceId.Value);
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to cancel queued deliveries for invoice {InvoiceId}", invoiceId.Value);
        }
    }
    /// <summary>
    /// Builds a fixed table-based HTML layout with inline styles. Only the company name, invoice
    /// number, issue date and due date are interpolated, each through E so markup characters in
    /// them are escaped. Dates are formatted with the current culture's month names, and line items
    /// and totals stay out of the body, which points to the attached PDF.
    /// </summary>
    private static string BuildHtmlEmailBody(Invoice invoice, string companyName)
    {
        var sb = new System.Text.StringBuilder();
        sb.Append("""
        <!DOCTYPE html>
        <html lang="en">
        <head>
        <meta charset="UTF-8">
        <meta name="viewport" content="width=device-width, initial-scale=1.0">
        <title>Invoice</title>
        </head>
        <body style="margin:0; padding:0; font-family:'Segoe UI', Tahoma, Geneva, Verdana, sans-serif; background-color:#f4f4f7; color:#333333;">
        <table role="presentation" width="100%" cellpadding="0" cellspacing="0" style="background-color:#f4f4f7;">
        <tr><td align="center" style="padding:24px 16px;">
        <table role="presentation" width="600" cellpadding="0" cellspacing="0" style="max-width:600px; width:100%; background-color:#ffffff; border-radius:8px; overflow:hidden; box-shadow:0 2px 8px rgba(0,0,0,0.08);">
        """);
        // Header — company name as plain text
        sb.Append($"""
        <tr>
        <td style="background-color:#2563eb; padding:28px 32px; text-align:center;">
        <h1 style="margin:0; font-size:22px; font-weight:600; color:#ffffff; letter-spacing:0.5px;">{E(companyName)}</h1>
        </td>
        </tr>
        """);
        // Invoice identification
        sb.Append($"""
        <tr>
        <td style="padding:28px 32px 0 32px;">
        <h2 style="margin:0 0 4px 0; font-size:20px; font-weight:600; color:#1a1a2e;">Invoice #{E(invoice.InvoiceNumber)}</h2>
        </td>
        </tr>
        """);
        // Date row
        sb.Append($"""
        <tr>
        <td style="padding:12px 32px 8px 32px;">
        <table role="presentation" width="100%" cellpadding="0" cellspacing="0">
        <tr>
        <td style="font-size:13px; color:#666666; padding-bottom:4px;">
        <strong style="color:#444444;">Date:</strong> {E(invoice.IssueDate.ToString("MMMM d, yyyy"))}
        </td>
        <td align="right" style="font-size:13px; color:#666666; padding-bottom:4px;">
        <strong style="color:#444444;">Due Date:</strong> {E(invoice.DueDate.ToString("MMMM d, yyyy"))}
        </td>
        </tr>
        </table>
        </td>
        </tr>
        """);
        // Body paragraph
        sb.Append("""
        <tr>
        <td style="padding:16px 32px 24px 32px;">
        <p style="margin:0; font-size:14px; color:#555555; line-height:1.6;">Please find the invoice details in the attached PDF.</p>
        </td>
        </tr>
        """);
        // Footer
        sb.Append("""
        <tr>
        <td style="padding:28px 32px; text-align:center; border-top:1px solid #e5e7eb; margin-top:24px;">
        <p style="margin:0; font-size:11px; color:#999999;">Sent via RenlaRa</p>
        </td>
        </tr>
        </table>
        </td></tr>
        </table>
        </body>
        </html>
        """);
        return sb.ToString();
    }
    /// <summary>
    /// Wraps WebUtility.HtmlEncode and turns null into an empty string; for example "A&amp;B"
    /// becomes "A&amp;amp;B". Being static, it needs no handler instance.
    /// </summary>
    internal static string E(string s) => System.Net.WebUtility.HtmlEncode(s ?? string.Empty);
}
