/*
 * Collects delivery settings for a recurring invoice schedule in a dialog and hands them back
 * through callbacks. Initialize seeds the fields, fills blanks with defaults, and raises change
 * notices for the derived properties. The change hooks for mode, offset, customer email and CC
 * re-raise the dependent flags, Summary and CanSave, then call Revalidate so ValidationMessage
 * follows each edit. Save revalidates, stops unless CanSave holds, and passes normalized values to
 * OnSaved. Cancel only raises OnCancelled.
 */
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Invoicing;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace RenlaRa.Desktop.ViewModels.Invoices;

/// <summary>
/// Lets the user choose how invoices generated from a recurring schedule are
/// delivered: left as drafts, emailed on creation, or emailed some days later.
/// </summary>
public partial class RecurringInvoiceDeliveryDialogViewModel : ViewModelBase
{
    /// <summary>
    /// When no provider is given, email counts as not configured, automatic sending counts as
    /// enabled, and there is no default CC, so only Manual can be saved.
    /// </summary>
    private readonly IEmailConfigurationProvider? _emailConfiguration;

    [ObservableProperty]
    private InvoiceSendMode _sendMode;

    [ObservableProperty]
    private string? _validationMessage;

    /// <summary>Raised with the chosen mode, offset, customer email, CC and BCC when the user saves.</summary>
    public Action<InvoiceSendMode, int, string?, string?, string?>? OnSaved { get; set; }

    public Action? OnCancelled { get; set; }

    [ObservableProperty]
    private int _sendOffsetDays = 3;

    [ObservableProperty]
    private string _customerEmail = string.Empty;

    [ObservableProperty]
    private string _customerName = "this customer";

    [ObservableProperty]
    private string _ccEmail = string.Empty;

    [ObservableProperty]
    private string _bccEmail = string.Empty;

    public RecurringInvoiceDeliveryDialogViewModel(IEmailConfigurationProvider? emailConfiguration = null)
    {
        _emailConfiguration = emailConfiguration;
    }

    public void Initialize(
        InvoiceSendMode sendMode,
        int sendOffsetDays,
        string? customerEmail,
        string? customerName,
        string? ccEmail = null,
        string? bccEmail = null)
    {
        SendMode = sendMode;
        // A zero or negative offset becomes 3, so 0 or -2 gives 3, while 7 stays 7.
        SendOffsetDays = sendOffsetDays > 0 ? sendOffsetDays : 3;
        CustomerEmail = customerEmail ?? string.Empty;
        CustomerName = customerName ?? "this customer";
        // A blank or whitespace-only CC falls back to the provider's DefaultCc, or to empty
        // without a provider.
        CcEmail = string.IsNullOrWhiteSpace(ccEmail)
            ? _emailConfiguration?.DefaultCc ?? string.Empty
            : ccEmail;
        BccEmail = bccEmail ?? string.Empty;
        ValidationMessage = null;
        // The generated SendMode setter raises notices only when the value changes, so
        // re-initializing with the same mode would leave the radio flags and text stale without
        // these explicit calls.
        OnPropertyChanged(nameof(IsManual));
        OnPropertyChanged(nameof(IsOnGeneration));
        OnPropertyChanged(nameof(IsDaysAfterGeneration));
        OnPropertyChanged(nameof(ShowOffset));
        OnPropertyChanged(nameof(Summary));
        OnPropertyChanged(nameof(CanSave));
    }

    public int CcCount => SplitAddresses(CcEmail).Length;

    public bool IsAutomaticSendingEnabled => _emailConfiguration?.AutomaticInvoiceSendingEnabled ?? true;

    /// <summary>
    /// The notice shows only when a sending mode is chosen and the provider reports automatic
    /// sending as off.
    /// </summary>
    public bool ShowSendingPausedNotice => !IsAutomaticSendingEnabled && IsAutoSendSelected;

    private static string[] SplitAddresses(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return [];
        }

        // Splits on commas or semicolons, trims each part and drops blanks, so "a, ;b " yields
        // ["a", "b"].
        return raw.Split([',', ';'], StringSplitOptions.RemoveEmptyEntries)
            .Select(address => address.Trim())
            .Where(address => address.Length > 0)
            .ToArray();
    }

    /// <summary>
    /// These three flags back radio buttons. A false value is ignored, so unchecking one button
    /// leaves the mode alone, and only checking another changes it.
    /// </summary>
    public bool IsManual
    {
        get => SendMode == InvoiceSendMode.Manual;
        set
        {
            if (value)
            {
                SendMode = InvoiceSendMode.Manual;
            }
        }
    }

    public bool IsOnGeneration
    {
        get => SendMode == InvoiceSendMode.OnGeneration;
        set
        {
            if (value)
            {
                SendMode = InvoiceSendMode.OnGeneration;
            }
        }
    }

    public bool IsDaysAfterGeneration
    {
        get => SendMode == InvoiceSendMode.DaysAfterGeneration;
        set
        {
            if (value)
            {
                SendMode = InvoiceSendMode.DaysAfterGeneration;
            }
        }
    }

    public bool ShowOffset => SendMode == InvoiceSendMode.DaysAfterGeneration;

    public bool IsAutoSendSelected => SendMode != InvoiceSendMode.Manual;

    public bool IsEmailConfigured => _emailConfiguration?.IsConfigured ?? false;

    public bool ShowEmailNotConfiguredWarning => IsAutoSendSelected && !IsEmailConfigured;

    public bool ShowMissingEmailWarning => IsAutoSendSelected && string.IsNullOrWhiteSpace(CustomerEmail);

    /// <summary>A sentence describing what the chosen settings will do.</summary>
    public string Summary
    {
        get
        {
            var ccCount = CcCount;
            // A CC count of 2 produces ", copying 2 other addresses", which is inserted after the
            // customer name.
            var copies = ccCount switch
            {
                0 => string.Empty,
                1 => ", copying one other address",
                _ => $", copying {ccCount} other addresses",
            };

            return SendMode switch
            {
                InvoiceSendMode.Manual => "Invoices are created as drafts. You send them yourself.",
                InvoiceSendMode.OnGeneration => $"Invoices are emailed to {CustomerName}{copies} on the day they are created.",
                InvoiceSendMode.DaysAfterGeneration when SendOffsetDays == 1 =>
                    $"Invoices are emailed to {CustomerName}{copies} one day after they are created.",
                InvoiceSendMode.DaysAfterGeneration =>
                    $"Invoices are emailed to {CustomerName}{copies} {SendOffsetDays} days after they are created.",
                _ => string.Empty,
            };
        }
    }

    /// <summary>
    /// Runs the same checks in the same order as Revalidate, so a change to one should be matched
    /// in the other. For example, DaysAfterGeneration with an offset of 400 gives false here and
    /// the 365-day message there.
    /// </summary>
    public bool CanSave
    {
        get
        {
            if (SendMode == InvoiceSendMode.Manual)
            {
                return true;
            }
            if (!IsEmailConfigured)
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(CustomerEmail))
            {
                return false;
            }
            if (SendMode == InvoiceSendMode.DaysAfterGeneration && (SendOffsetDays < 1 || SendOffsetDays > 365))
            {
                return false;
            }
            return true;
        }
    }

    private void Revalidate()
    {
        // Checks stop at the first failure, so an unconfigured mailbox hides the missing-address
        // message until it is fixed.
        if (SendMode == InvoiceSendMode.Manual)
        {
            ValidationMessage = null;
            return;
        }
        if (!IsEmailConfigured)
        {
            ValidationMessage = "Outgoing email is not configured. Set it up in Settings ▸ Email before turning on automatic sending.";
            return;
        }
        if (string.IsNullOrWhiteSpace(CustomerEmail))
        {
            ValidationMessage = $"{CustomerName} has no email address on file.";
            return;
        }
        if (SendMode == InvoiceSendMode.DaysAfterGeneration && SendOffsetDays < 1)
        {
            ValidationMessage = "Enter at least one day, or choose \"When the invoice is created\".";
            return;
        }
        if (SendMode == InvoiceSendMode.DaysAfterGeneration && SendOffsetDays > 365)
        {
            ValidationMessage = "The delay cannot be more than 365 days.";
            return;
        }
        ValidationMessage = null;
    }

    [RelayCommand]
    private void Save()
    {
        // Revalidates before the guard, so a blocked save still shows why it was refused.
        Revalidate();
        if (!CanSave)
        {
            return;
        }

        // Modes other than DaysAfterGeneration report an offset of 0, even if the offset field
        // holds an edited value.
        var offsetDays = SendMode == InvoiceSendMode.DaysAfterGeneration ? SendOffsetDays : 0;
        var email = string.IsNullOrWhiteSpace(CustomerEmail) ? null : CustomerEmail.Trim();
        var ccAddresses = SplitAddresses(CcEmail);
        // CC and BCC are rebuilt as a list joined by a comma and a space, or null when empty, so
        // "a;b" is passed on as "a, b".
        var cc = ccAddresses.Length == 0 ? null : string.Join(", ", ccAddresses);
        var bccAddresses = SplitAddresses(BccEmail);
        var bcc = bccAddresses.Length == 0 ? null : string.Join(", ", bccAddresses);
        OnSaved?.Invoke(SendMode, offsetDays, email, cc, bcc);
    }

    [RelayCommand]
    private void Cancel()
    {
        OnCancelled?.Invoke();
    }

    /// <summary>
    /// The mode drives almost every derived property, so all of them are re-raised before
    /// revalidating.
    /// </summary>
    partial void OnSendModeChanged(InvoiceSendMode value)
    {
        OnPropertyChanged(nameof(IsManual));
        OnPropertyChanged(nameof(IsOnGeneration));
        OnPropertyChanged(nameof(IsDaysAfterGeneration));
        OnPropertyChanged(nameof(ShowOffset));
        OnPropertyChanged(nameof(IsAutoSendSelected));
        OnPropertyChanged(nameof(ShowEmailNotConfiguredWarning));
        OnPropertyChanged(nameof(ShowMissingEmailWarning));
        OnPropertyChanged(nameof(ShowSendingPausedNotice));
        OnPropertyChanged(nameof(Summary));
        OnPropertyChanged(nameof(CanSave));
        Revalidate();
    }

    partial void OnSendOffsetDaysChanged(int value)
    {
        OnPropertyChanged(nameof(Summary));
        OnPropertyChanged(nameof(CanSave));
        Revalidate();
    }

    partial void OnCustomerEmailChanged(string value)
    {
        OnPropertyChanged(nameof(ShowMissingEmailWarning));
        OnPropertyChanged(nameof(Summary));
        OnPropertyChanged(nameof(CanSave));
        Revalidate();
    }

    /// <summary>
    /// BccEmail has no matching hook because no derived property reads it.
    /// </summary>
    partial void OnCcEmailChanged(string value)
    {
        OnPropertyChanged(nameof(CcCount));
        OnPropertyChanged(nameof(Summary));
        OnPropertyChanged(nameof(CanSave));
        Revalidate();
    }
}
