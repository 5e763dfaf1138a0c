/*
 * Exposes SMTP and invoice-sender settings by reading the desktop settings service on every
 * property access, so later changes to those settings show up without rebuilding this object.
 */
using RenlaRa.Application.Common.Interfaces;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Email configuration provider for the Desktop version.
/// Implements IEmailConfigurationProvider interface.
/// </summary>
public class DesktopEmailConfigurationProvider : IEmailConfigurationProvider
{
    private readonly IDesktopSettingsService _settings;

    public DesktopEmailConfigurationProvider(IDesktopSettingsService settings)
    {
        _settings = settings;
    }

    public string SmtpHost => _settings.SmtpHost;
    public int SmtpPort => _settings.SmtpPort;
    public string SmtpUsername => _settings.SmtpUsername;
    public string SmtpPassword => _settings.SmtpPassword;
    public bool SmtpEnableSsl => _settings.SmtpEnableSsl;

    public string FromEmail => _settings.InvoiceFromEmail;

    /// <summary>
    /// Falls back to a fixed application name when the company name is null, empty or whitespace.
    /// </summary>
    public string FromName
    {
        get
        {
            if (string.IsNullOrWhiteSpace(_settings.CompanyName))
            {
                return "OtterLedger";
            }
            return _settings.CompanyName;
        }
    }

    public bool AutomaticInvoiceSendingEnabled => _settings.AutomaticInvoiceSendingEnabled;

    public string? DefaultCc => _settings.InvoiceDefaultCc;

    /// <summary>
    /// Checks only host, password and sender address. Username and port are not tested, so an empty
    /// username still counts as configured.
    /// </summary>
    public bool IsConfigured =>
        !string.IsNullOrWhiteSpace(SmtpHost) &&
        !string.IsNullOrWhiteSpace(SmtpPassword) &&
        !string.IsNullOrWhiteSpace(FromEmail);
}
