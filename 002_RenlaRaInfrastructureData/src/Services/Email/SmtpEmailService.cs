/*
 * Sends one HTML email over SMTP using settings read from the configuration provider on each call.
 * It first rejects a missing host, password or sender with InvalidOperationException. It then
 * builds a MailMessage with its recipients and attachments and opens an SmtpClient for that single
 * message. SMTP failures are logged and rethrown as InvalidOperationException carrying the status
 * code.
 */
using System.Net.Mail;
using System.Net;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;

namespace RenlaRa.Infrastructure.Data.Services.Email;

public class SmtpEmailService : IEmailService
{
    private readonly IEmailConfigurationProvider _config;
    private readonly ILogger<SmtpEmailService> _logger;

    public SmtpEmailService(IEmailConfigurationProvider config, ILogger<SmtpEmailService> logger)
    {
        _config = config;
        _logger = logger;
    }

    public async Task SendAsync(
        string recipientEmail,
        string subject,
        string htmlBody,
        string? ccEmail = null,
        string? bccEmail = null,
        IReadOnlyList<EmailAttachment>? attachments = null,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(_config.SmtpHost))
            throw new InvalidOperationException("SMTP host is not configured. Set it in Settings > Email.");

        if (string.IsNullOrWhiteSpace(_config.SmtpPassword))
            throw new InvalidOperationException("SMTP password is not configured. Set it in Settings > Email.");

        if (string.IsNullOrWhiteSpace(_config.FromEmail))
            throw new InvalidOperationException("From email address is not configured. Set it in Settings > Email.");

        // When no separate username is set, the sender address doubles as the login name.
        var username = string.IsNullOrWhiteSpace(_config.SmtpUsername)
            ? _config.FromEmail
            : _config.SmtpUsername;

        using var message = new MailMessage();

        message.From = new MailAddress(_config.FromEmail, _config.FromName);
        message.To.Add(new MailAddress(recipientEmail));
        message.Subject = subject;
        message.Body = htmlBody;
        message.IsBodyHtml = true;

        if (!string.IsNullOrWhiteSpace(ccEmail))
        {
            foreach (var addr in ccEmail.Split([';', ','], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                message.CC.Add(new MailAddress(addr));
        }

        if (!string.IsNullOrWhiteSpace(bccEmail))
        {
            foreach (var addr in bccEmail.Split([';', ','], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                message.Bcc.Add(new MailAddress(addr));
        }

        if (attachments != null)
        {
            foreach (var att in attachments)
            {
                // Zero-length attachments are skipped. Each stream is owned by its Attachment and
                // released when the message is disposed at the end of the method.
                if (att.Content.Length == 0) continue;
                var stream = new MemoryStream(att.Content);
                message.Attachments.Add(new System.Net.Mail.Attachment(stream, att.FileName, att.MimeType));
            }
        }

        _logger.LogInformation("Sending email via SMTP ({SmtpHost}:{SmtpPort}) to {Recipient}",
            _config.SmtpHost, _config.SmtpPort, recipientEmail);

        // The client is created per call and disposed afterwards, so no connection is shared
        // between sends.
        using var client = new SmtpClient(_config.SmtpHost, _config.SmtpPort);
        client.EnableSsl = _config.SmtpEnableSsl;
        client.Credentials = new NetworkCredential(username, _config.SmtpPassword);
        try
        {
            await client.SendMailAsync(message, cancellationToken);
        }
        catch (SmtpException ex)
        {
            // Only SmtpException is translated here; cancellation and other errors reach the
            // caller unchanged.
            _logger.LogError(ex, "SMTP send failed: {StatusCode} {Message}", ex.StatusCode, ex.Message);
            throw new InvalidOperationException($"Failed to send email via SMTP: {ex.StatusCode} - {ex.Message}", ex);
        }

        _logger.LogInformation("Email sent successfully via SMTP to {Recipient}", recipientEmail);
    }
}
