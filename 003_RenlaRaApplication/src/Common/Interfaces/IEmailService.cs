namespace RenlaRa.Application.Common.Interfaces;

// EmailAttachment (file name, content, MIME type) is declared once, in EmailAttachment.cs.

/// <summary>
/// General-purpose email sending abstraction.
/// </summary>
public interface IEmailService
{
    /// <param name="recipientEmail">Recipient email address</param>
    /// <param name="subject">Email subject line</param>
    /// <param name="htmlBody">HTML body content</param>
    /// <param name="ccEmail">Optional CC email address</param>
    /// <param name="bccEmail">Optional BCC email address</param>
    /// <param name="attachments">Optional file attachments</param>
    /// <param name="cancellationToken">Cancellation token</param>
    Task SendAsync(
        string recipientEmail,
        string subject,
        string htmlBody,
        string? ccEmail = null,
        string? bccEmail = null,
        IReadOnlyList<EmailAttachment>? attachments = null,
        CancellationToken cancellationToken = default);
}
