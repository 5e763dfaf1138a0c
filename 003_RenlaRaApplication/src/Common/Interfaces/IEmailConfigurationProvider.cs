namespace RenlaRa.Application.Common.Interfaces;

/// <summary>
/// Provides SMTP and email configuration values.
/// Values are loaded from user preferences or application settings.
/// </summary>
public interface IEmailConfigurationProvider
{
    /// <summary>
    /// Check IsConfigured before relying on these SMTP values.
    /// </summary>
    string SmtpHost { get; }
    int SmtpPort { get; }
    string SmtpUsername { get; }
    string SmtpPassword { get; }
    bool SmtpEnableSsl { get; }
    /// <summary>
    /// May be null, so senders need a fallback address and display name.
    /// </summary>
    string? FromEmail { get; }
    string? FromName { get; }
    bool IsConfigured { get; }
    bool AutomaticInvoiceSendingEnabled { get; }
    string? DefaultCc { get; }
}
