using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Settings;

/// <summary>
/// Manages Email Settings settings and commands.
/// </summary>
public partial class EmailSettingsViewModel : ViewModelBase
{
    private readonly IDesktopSettingsService _settingsService;
    private readonly IApiKeyEncryptionService _encryptionService;
    private readonly IEmailService _emailService;
    private bool _isLoading;

    /// <summary>
    /// Gets or sets the SMTP password.
    /// </summary>
    [ObservableProperty]
    private string _smtpPassword = string.Empty;

    /// <summary>
    /// Gets or sets a value indicating whether the SMTP password is shown.
    /// </summary>
    [ObservableProperty]
    private bool _showSmtpPassword;

    /// <summary>
    /// Gets or sets the sender address for invoices.
    /// </summary>
    [ObservableProperty]
    private string _invoiceFromEmail = string.Empty;

    /// <summary>
    /// Gets or sets the default CC address for invoices.
    /// </summary>
    [ObservableProperty]
    private string _invoiceDefaultCc = string.Empty;

    /// <summary>
    /// Gets or sets the default BCC address for invoices.
    /// </summary>
    [ObservableProperty]
    private string _invoiceDefaultBcc = string.Empty;

    /// <summary>
    /// Gets or sets a value indicating whether invoices are sent automatically.
    /// </summary>
    [ObservableProperty]
    private bool _automaticInvoiceSendingEnabled = true;

    // SMTP / Email Service Settings

    /// <summary>
    /// Gets or sets the SMTP host.
    /// </summary>
    [ObservableProperty]
    private string _smtpHost = string.Empty;

    /// <summary>
    /// Gets or sets the SMTP port.
    /// </summary>
    [ObservableProperty]
    private string _smtpPort = "587";

    /// <summary>
    /// Gets or sets the SMTP user name.
    /// </summary>
    [ObservableProperty]
    private string _smtpUsername = string.Empty;

    /// <summary>
    /// Gets or sets a value indicating whether SSL is used for SMTP.
    /// </summary>
    [ObservableProperty]
    private bool _smtpEnableSsl = true;

    /// <summary>
    /// Gets or sets a value indicating whether a test email is being sent.
    /// </summary>
    [ObservableProperty]
    private bool _isSendingTestEmail;

    /// <summary>
    /// Gets or sets the result message of the last test email.
    /// </summary>
    [ObservableProperty]
    private string? _testEmailResult;

    /// <summary>
    /// Gets or sets a value indicating whether the last test email succeeded.
    /// </summary>
    [ObservableProperty]
    private bool _testEmailSuccess;

    /// <summary>
    /// Gets a value indicating whether the test success message is shown.
    /// </summary>
    public bool ShowTestSuccess => TestEmailSuccess && !string.IsNullOrEmpty(TestEmailResult);
    /// <summary>
    /// Gets a value indicating whether the test failure message is shown.
    /// </summary>
    public bool ShowTestFailure => !TestEmailSuccess && !string.IsNullOrEmpty(TestEmailResult);
    /// <summary>
    /// Gets the masked SMTP password.
    /// </summary>
    public string MaskedSmtpPassword => MaskSecret(SmtpPassword);
    /// <summary>
    /// Gets a value indicating whether this instance can send test email.
    /// </summary>
    public bool CanSendTestEmail => !IsSendingTestEmail
        && !string.IsNullOrWhiteSpace(SmtpPassword)
        && !string.IsNullOrWhiteSpace(InvoiceFromEmail)
        && !string.IsNullOrWhiteSpace(SmtpHost);

    /// <summary>
    /// Initializes a new instance of the <see cref="EmailSettingsViewModel"/> class.
    /// </summary>
    /// <param name="settingsService">The settings service.</param>
    /// <param name="encryptionService">The encryption service.</param>
    /// <param name="emailService">The email service.</param>
    public EmailSettingsViewModel(IDesktopSettingsService settingsService, IApiKeyEncryptionService encryptionService, IEmailService emailService)
    {
        _settingsService = settingsService;
        _encryptionService = encryptionService;
        _emailService = emailService;

        LoadSettings();
    }

    /// <summary>
    /// Copies stored settings into the bound properties. _isLoading is set for the whole copy so
    /// the change handlers neither write the values straight back to the settings service nor raise
    /// extra notifications.
    /// </summary>
    private void LoadSettings()
    {
        _isLoading = true;
        try
        {
            // Passes a setter so a migrated legacy password is saved back in encrypted form on
            // first load.
            SmtpPassword = MigrateAndDecryptSecret(_settingsService.SmtpPassword, key => _settingsService.SmtpPassword = key);

            // Invoice Settings
            InvoiceFromEmail = _settingsService.InvoiceFromEmail;
            InvoiceDefaultCc = _settingsService.InvoiceDefaultCc;
            AutomaticInvoiceSendingEnabled = _settingsService.AutomaticInvoiceSendingEnabled;
            InvoiceDefaultBcc = _settingsService.InvoiceDefaultBcc;

            // SMTP / Email Settings
            SmtpHost = _settingsService.SmtpHost;
            // SmtpPort is edited as text; the stored integer is converted here and parsed back in
            // OnSmtpPortChanged.
            SmtpPort = _settingsService.SmtpPort.ToString();
            SmtpUsername = _settingsService.SmtpUsername;
            SmtpEnableSsl = _settingsService.SmtpEnableSsl;
        }
        finally
        {
            // Cleared in finally so a throwing getter cannot leave every change handler muted for
            // the life of the view model.
            _isLoading = false;
        }
    }

    /// <summary>
    /// Returns the stored secret in plain form, and empty when nothing is stored. A value that
    /// fails to decrypt is taken as an older plain-text entry: it is encrypted, written back
    /// through saveBack, and returned unchanged so the screen still shows it.
    /// </summary>
    private string MigrateAndDecryptSecret(string storedValue, Action<string> saveBack)
    {
        if (string.IsNullOrEmpty(storedValue))
        {
            return string.Empty;
        }

        try
        {
            return _encryptionService.Decrypt(storedValue);
        }
        catch
        {
            // Legacy plain text fallback
            var encrypted = _encryptionService.Encrypt(storedValue);
            saveBack(encrypted);
            return storedValue; // return unencrypted
        }
    }

    /// <summary>
    /// Performs the ToggleShowSmtpPassword operation.
    /// </summary>
    [RelayCommand]
    private void ToggleShowSmtpPassword()
    {
        ShowSmtpPassword = !ShowSmtpPassword;
    }

    private static string MaskSecret(string secret)
    {
        if (string.IsNullOrEmpty(secret))
        {
            return string.Empty;
        }

        // Secrets of four characters or fewer are fully starred, because showing the first four
        // would show all of them.
        if (secret.Length <= 4)
        {
            return new string('*', secret.Length);
        }

        // Keeps the first four characters and caps the stars at 20, so the masked text does not
        // reveal the full length of long secrets. For a 30-character secret this gives 4 visible
        // characters and 20 stars.
        return secret[..4] + new string('*', Math.Min(secret.Length - 4, 20));
    }

    /// <summary>
    /// Performs the SendTestEmailAsync operation.
    /// </summary>
    [RelayCommand]
    private async Task SendTestEmailAsync()
    {
        // Repeats the CanSendTestEmail checks because the command can be invoked without going
        // through the bound flag.
        if (string.IsNullOrWhiteSpace(SmtpPassword) || string.IsNullOrWhiteSpace(InvoiceFromEmail) || string.IsNullOrWhiteSpace(SmtpHost))
        {
            return;
        }

        // Busy flag and cleared result are raised before the await so the button disables and the
        // old message hides at once.
        IsSendingTestEmail = true;
        TestEmailResult = null;
        OnPropertyChanged(nameof(CanSendTestEmail));
        try
        {
            // Persists pending edits first, since the email service reads its configuration from
            // stored settings rather than from these properties.
            await _settingsService.SaveAsync();

            var testHtml = $"""
                <html>
                <body style="font-family: 'Segoe UI', Tahoma, Geneva, Verdana, sans-serif; padding: 24px;">
                <h2 style="color: #2563eb;">RenlaRa Test Email</h2>
                <p>This is a test email from RenlaRa to verify your SMTP configuration.</p>
                <p><strong>SMTP Host:</strong> {SmtpHost}:{SmtpPort}</p>
                <p><strong>From:</strong> {InvoiceFromEmail}</p>
                <p style="color: #666; font-size: 12px; margin-top: 24px;">
                If you received this email, your configuration is working correctly.
                </p>
                </body>
                </html>
                """;

            // The test message goes to the sender address itself, so a success means that mailbox
            // can send to itself.
            await _emailService.SendAsync(InvoiceFromEmail, "OtterLedger - Test Email", testHtml);
            TestEmailSuccess = true;
            TestEmailResult = "Test email sent successfully to " + InvoiceFromEmail + "!";
        }
        catch (Exception ex)
        {
            TestEmailSuccess = false;
            TestEmailResult = "Failed: " + ex.Message;
        }
        finally
        {
            // Derived flags are raised by hand because they depend on several fields and the
            // generator does not track them.
            IsSendingTestEmail = false;
            OnPropertyChanged(nameof(CanSendTestEmail));
            OnPropertyChanged(nameof(ShowTestSuccess));
            OnPropertyChanged(nameof(ShowTestFailure));
        }
    }

    /// <summary>
    /// Each handler below follows the same rule: it does nothing during LoadSettings, and otherwise
    /// writes the edit straight to the settings service. Saving to disk happens elsewhere, for
    /// example before a test email.
    /// </summary>
    partial void OnSmtpPasswordChanged(string value)
    {
        if (_isLoading)
        {
            return;
        }
        // MaskedSmtpPassword and CanSendTestEmail are computed from this field, so the bindings
        // need an explicit notification.
        OnPropertyChanged(nameof(MaskedSmtpPassword));
        OnPropertyChanged(nameof(CanSendTestEmail));

        // The password is forwarded as typed; whatever keeps it encrypted at rest is not part of
        // this view model.
        _settingsService.SmtpPassword = value;
    }

    partial void OnInvoiceFromEmailChanged(string value)
    {
        if (_isLoading)
        {
            return;
        }

        OnPropertyChanged(nameof(CanSendTestEmail));
        _settingsService.InvoiceFromEmail = value;
    }

    partial void OnInvoiceDefaultCcChanged(string value)
    {
        if (_isLoading)
        {
            return;
        }

        _settingsService.InvoiceDefaultCc = value;
    }

    partial void OnInvoiceDefaultBccChanged(string value)
    {
        if (_isLoading)
        {
            return;
        }

        _settingsService.InvoiceDefaultBcc = value;
    }

    partial void OnAutomaticInvoiceSendingEnabledChanged(bool value)
    {
        if (_isLoading)
        {
            return;
        }

        _settingsService.AutomaticInvoiceSendingEnabled = value;
    }

    partial void OnSmtpHostChanged(string value)
    {
        if (_isLoading)
        {
            return;
        }
        OnPropertyChanged(nameof(CanSendTestEmail));

        _settingsService.SmtpHost = value;
    }

    partial void OnSmtpPortChanged(string value)
    {
        if (_isLoading)
        {
            return;
        }

        // Only whole numbers from 1 to 65535 are stored. Other text stays in the box but leaves
        // the last valid port in settings, so typing "70000" keeps 587.
        if (int.TryParse(value, out var port) && port > 0 && port <= 65535)
        {
            _settingsService.SmtpPort = port;
        }
    }

    partial void OnSmtpUsernameChanged(string value)
    {
        if (_isLoading)
        {
            return;
        }

        _settingsService.SmtpUsername = value;
    }

    partial void OnSmtpEnableSslChanged(bool value)
    {
        if (_isLoading)
        {
            return;
        }

        _settingsService.SmtpEnableSsl = value;
    }
}
