/*
 * Shows one invoice, picked by the Guid passed on navigation, and carries out the actions a user
 * can take on it. LoadInvoiceAsync fetches the invoice and its activity list through the mediator
 * and stores them in Invoice and Activities. It then raises change notices for the computed
 * display properties and loads the attachment panel. Each command sends its own mediator command
 * and then calls LoadInvoiceAsync again, so the screen always shows stored data rather than local
 * edits. Boolean flags open and close the mark-sent, void, email and sent-date editors, while PDF
 * export and printing share IsGeneratingPdf.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using RenlaRa.Application.Invoices.DTOs;
using RenlaRa.Application.Invoices.Commands.VoidInvoice;
using RenlaRa.Application.Invoices.Commands.MarkSent;
using RenlaRa.Application.Invoices.Commands.RevertToDraft;
using RenlaRa.Application.Invoices.Commands.EmailInvoice;
using RenlaRa.Application.Invoices.Commands.UpdateSentDate;
using RenlaRa.Application.Invoices.Queries.GetInvoiceById;
using RenlaRa.Application.Invoices.Queries.GetInvoiceActivities;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Views.Invoices;
using RenlaRa.Domain.Attachments;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Shared.Utilities;
using System.Diagnostics;
using RenlaRa.Desktop.ViewModels.Attachments;

namespace RenlaRa.Desktop.ViewModels.Invoices;

public partial class InvoiceDetailViewModel : ViewModelBase, INavigationAware
{
    private readonly IMediator _mediator;
    private readonly INavigationService _navigationService;
    private readonly IInvoicePdfService _pdfService;
    private readonly IDesktopSettingsService _settingsService;
    /// <summary>
    /// Optional dependency: when it is null the view model has no attachment panel, and null is
    /// also what the payment dialog receives.
    /// </summary>
    private readonly IAttachmentStorageService? _attachmentStorageService;
    /// <summary>
    /// Set only by OnNavigatedTo; Guid.Empty means no invoice has been chosen, and LoadInvoiceAsync
    /// then does nothing.
    /// </summary>
    private Guid _invoiceId;

    [ObservableProperty]
    private InvoiceDto? _invoice;

    [ObservableProperty]
    private bool _isVoidDialogOpen;

    [ObservableProperty]
    private bool _isMarkSentDialogOpen;

    [ObservableProperty]
    private bool _isEmailDialogOpen;

    [ObservableProperty]
    private string _emailTo = string.Empty;

    [ObservableProperty]
    private string _emailCc = string.Empty;

    [ObservableProperty]
    private string _emailBcc = string.Empty;

    [ObservableProperty]
    private string _emailFrom = string.Empty;

    [ObservableProperty]
    private bool _isSendingEmail;

    [ObservableProperty]
    private string? _emailError;

    [ObservableProperty]
    private string _voidReason = string.Empty;

    [ObservableProperty]
    private AttachmentPanelViewModel? _attachmentPanel;

    /// <summary>
    /// Kept newest-first by LoadInvoiceAsync; the email-history properties below are computed from
    /// it.
    /// </summary>
    public ObservableCollection<InvoiceActivityDto> Activities { get; } = [];

    public bool HasInvoice => Invoice != null;
    /// <summary>
    /// The null-conditional makes the comparison false when there is no invoice or no payment list,
    /// so this never throws.
    /// </summary>
    public bool HasPayments => Invoice?.Payments?.Count > 0;
    public bool HasActivities => Activities.Count > 0;
    public bool HasLineItems => Invoice?.LineItems?.Count > 0;
    /// <summary>
    /// With no invoice the status pattern is matched against null and passes, but the final
    /// customer-email check fails, so the result is still false. Otherwise emailing needs a status
    /// other than Draft, Paid or Cancelled, plus SMTP host, password and sender address in
    /// settings.
    /// </summary>
    public bool CanEmailInvoice => Invoice?.Status is not InvoiceStatus.Draft
                                   and not InvoiceStatus.Paid
                                   and not InvoiceStatus.Cancelled
                                   && !string.IsNullOrWhiteSpace(_settingsService.SmtpPassword)
                                   && !string.IsNullOrWhiteSpace(_settingsService.InvoiceFromEmail)
                                   && !string.IsNullOrWhiteSpace(_settingsService.SmtpHost)
                                   && !string.IsNullOrEmpty(Invoice?.CustomerEmail);
    /// <summary>
    /// Only a Sent invoice qualifies; Viewed, Overdue and the rest cannot be reverted from this
    /// screen.
    /// </summary>
    public bool CanRevertToDraft => Invoice is { Status: InvoiceStatus.Sent };

    /// <summary>
    /// A null invoice gives a null status, which falls to the default arm and styles as "Draft".
    /// </summary>
    public string StatusClass => Invoice?.Status switch
    {
        InvoiceStatus.Draft => "Draft",
        InvoiceStatus.Sent => "Sent",
        InvoiceStatus.Viewed => "Viewed",
        InvoiceStatus.PartiallyPaid => "PartiallyPaid",
        InvoiceStatus.Paid => "Paid",
        InvoiceStatus.Overdue => "Overdue",
        InvoiceStatus.Cancelled => "Cancelled",
        _ => "Draft"
    };

    public string DueStatusText
    {
        get
        {
            // Paid and Cancelled invoices show no due text, whatever their due date.
            if (Invoice == null || Invoice.Status == InvoiceStatus.Paid || Invoice.Status == InvoiceStatus.Cancelled)
                return string.Empty;

            var daysUntilDue = Invoice.DaysUntilDue;
            // DaysUntilDue of -3 gives "3 days overdue", 0 "Due today", 1 "Due tomorrow", and 5
            // "Due in 5 days".
            if (daysUntilDue < 0)
                return $"{Math.Abs(daysUntilDue)} days overdue";
            if (daysUntilDue == 0)
                return "Due today";
            if (daysUntilDue == 1)
                return "Due tomorrow";
            return $"Due in {daysUntilDue} days";
        }
    }

    /// <summary>
    /// Amounts are formatted with the current culture's currency format; only the no-invoice
    /// fallback is a fixed string.
    /// </summary>
    public string FormattedSubtotal => Invoice?.Subtotal.ToString("C") ?? "$0.00";
    public string FormattedTax => Invoice?.TaxAmount.ToString("C") ?? "$0.00";
    public string FormattedTotal => Invoice?.Total.ToString("C") ?? "$0.00";
    public string FormattedAmountPaid => Invoice?.AmountPaid.ToString("C") ?? "$0.00";
    public string FormattedAmountDue => Invoice?.AmountDue.ToString("C") ?? "$0.00";
    public string FormattedIssueDate => Invoice?.IssueDate.ToString("MMM d, yyyy") ?? string.Empty;
    public string FormattedDueDate => Invoice?.DueDate.ToString("MMM d, yyyy") ?? string.Empty;
    /// <summary>
    /// The sent date is converted to local time and shown with the hour, whereas issue, due and
    /// paid dates are formatted as stored, without time.
    /// </summary>
    public string FormattedSentDate => Invoice?.SentDate?.ToLocalTime().ToString("MMM d, yyyy h:mm tt") ?? string.Empty;
    public string FormattedPaidDate => Invoice?.PaidDate?.ToString("MMM d, yyyy") ?? string.Empty;
    public bool ShowTaxLine => Invoice?.ApplyTax == true && Invoice.TaxAmount > 0;
    /// <summary>
    /// The number of times an invoice was emailed is inferred from "sent" activity text
    /// containing "sent to", compared without regard to case, so if that wording changes, this
    /// check, TimesEmailed and the resend warning all stop counting emails.
    /// </summary>
    public bool HasBeenEmailed => Activities.Any(a => a.ActivityType == InvoiceActivityType.Sent && a.Description.Contains("sent to", StringComparison.OrdinalIgnoreCase));
    /// <summary>
    /// Uses the same "sent to" filter as HasBeenEmailed and takes the latest matching activity;
    /// empty when there is none.
    /// </summary>
    public string FormattedEmailedDate =>
        Activities
            .Where(a => a.ActivityType == InvoiceActivityType.Sent && a.Description.Contains("sent to", StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(a => a.OccurredAt)
            .FirstOrDefault()?.OccurredAt.ToLocalTime()
            .ToString("MMM d, yyyy h:mm tt") ?? string.Empty;
    public int TimesEmailed => Activities.Count(a => a.ActivityType == InvoiceActivityType.Sent && a.Description.Contains("sent to", StringComparison.OrdinalIgnoreCase));
    public string AlreadyEmailedWarning
    {
        get
        {
            var count = TimesEmailed;
            // With one email on record the text names its date; with 3 it says "emailed 3 times"
            // and gives the most recent date.
            return count switch
            {
                0 => string.Empty,
                1 => $"This invoice was already emailed on {FormattedEmailedDate}. Sending again will deliver a second copy.",
                _ => $"This invoice has already been emailed {count} times, most recently on {FormattedEmailedDate}. Sending again will deliver another copy."
            };
        }
    }

    public InvoiceDetailViewModel(
        IMediator mediator,
        INavigationService navigationService,
        IInvoicePdfService pdfService,
        IDesktopSettingsService settingsService,
        IAttachmentStorageService? attachmentStorageService = null)
    {
        _mediator = mediator;
        _navigationService = navigationService;
        _pdfService = pdfService;
        _settingsService = settingsService;
        _attachmentStorageService = attachmentStorageService;

        // The panel is created once here and reused on every reload; only SetEntity changes which
        // invoice it points at.
        if (attachmentStorageService is not null)
        {
            AttachmentPanel = new AttachmentPanelViewModel(mediator, attachmentStorageService)
            {
                DefaultLinkType = AttachmentLinkType.Invoice
            };
        }
    }

    public void OnNavigatedTo(object? parameter)
    {
        // Any parameter that is not a Guid is ignored and nothing loads.
        if (parameter is Guid invoiceId)
        {
            _invoiceId = invoiceId;
            LoadInvoiceAsync();
        }
    }

    public void OnNavigatedFrom()
    {
    }

    [RelayCommand]
    public async Task LoadInvoiceAsync()
    {
        // Guards against reloads before navigation has supplied an id.
        if (_invoiceId == Guid.Empty)
            return;

        IsLoading = true;
        ClearError();

        try
        {
            var query = new GetInvoiceByIdQuery(_invoiceId);
            var invoice = await _mediator.Send(query);
            Invoice = invoice;

            var activitiesQuery = new GetInvoiceActivitiesQuery(_invoiceId);
            var activities = await _mediator.Send(activitiesQuery);
            Activities.Clear();
            // Sorted here so the list shows newest first, whatever order the query returns.
            foreach (var activity in activities.OrderByDescending(a => a.OccurredAt))
            {
                Activities.Add(activity);
            }

            // The computed properties read Invoice and Activities, and the generated Invoice
            // setter announces only Invoice itself, so each one is raised by hand. A new computed
            // property must be added to this list, or the view keeps its old value.
            OnPropertyChanged(nameof(HasInvoice));
            OnPropertyChanged(nameof(HasPayments));
            OnPropertyChanged(nameof(HasActivities));
            OnPropertyChanged(nameof(HasLineItems));
            OnPropertyChanged(nameof(StatusClass));
            OnPropertyChanged(nameof(DueStatusText));
            OnPropertyChanged(nameof(FormattedSubtotal));
            OnPropertyChanged(nameof(FormattedTax));
            OnPropertyChanged(nameof(FormattedTotal));
            OnPropertyChanged(nameof(FormattedAmountPaid));
            OnPropertyChanged(nameof(FormattedAmountDue));
            OnPropertyChanged(nameof(FormattedIssueDate));
            OnPropertyChanged(nameof(FormattedDueDate));
            OnPropertyChanged(nameof(FormattedSentDate));
            OnPropertyChanged(nameof(SentDateDisplay));
            OnPropertyChanged(nameof(FormattedPaidDate));
            OnPropertyChanged(nameof(ShowTaxLine));
            OnPropertyChanged(nameof(HasBeenEmailed));
            OnPropertyChanged(nameof(FormattedEmailedDate));
            OnPropertyChanged(nameof(CanEmailInvoice));
            OnPropertyChanged(nameof(CanRevertToDraft));

            // The attachments are loaded only after the invoice query succeeds, so a failed load
            // leaves the panel unchanged.
            if (AttachmentPanel is not null)
            {
                AttachmentPanel.SetEntity(AttachmentEntityType.Invoice, _invoiceId);
                await AttachmentPanel.LoadAttachmentsAsync();
            }

        }
        catch (Exception ex)
        {
            // Any failure from either query or the attachment load ends up here, and Invoice keeps
            // whatever was last assigned.
            SetError($"Failed to load invoice: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void GoBack() => _navigationService.NavigateTo("Invoices");

    [RelayCommand]
    private void EditInvoice()
    {
        if (Invoice == null)
            return;

        _navigationService.NavigateTo("InvoiceEditor", Invoice.Id);
    }

    [RelayCommand]
    private void OpenMarkSentDialog()
    {
        // The dialog opens only when the invoice itself reports it can be marked sent; otherwise
        // the command does nothing.
        if (Invoice?.CanMarkSent == true)
            IsMarkSentDialogOpen = true;
    }

    [RelayCommand]
    private async Task ConfirmMarkSentAsync()
    {
        if (Invoice == null)
            return;

        IsLoading = true;
        try
        {
            var command = new MarkInvoiceSentCommand(Invoice.Id);
            await _mediator.Send(command);
            // The dialog is closed only after the command succeeds; on failure it stays open and
            // the error is shown.
            IsMarkSentDialogOpen = false;
            await LoadInvoiceAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to mark invoice as sent: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void CancelMarkSent()
    {
        IsMarkSentDialogOpen = false;
    }

    /// <summary>
    /// Switches to a placeholder when there is no sent date, so the view needs no null handling.
    /// </summary>
    public string SentDateDisplay => Invoice?.SentDate == null ? "Not sent yet" : FormattedSentDate;

    [ObservableProperty]
    private bool _isEditingSentDate;

    [ObservableProperty]
    private DateTime? _editableSentDate;

    [RelayCommand]
    private void BeginEditSentDate()
    {
        if (Invoice?.CanEditSentDate != true)
            return;

        // Without a stored sent date, the editor starts at today. The time is dropped because the
        // editor works in whole local days.
        EditableSentDate = (Invoice.SentDate ?? DateTime.Now).ToLocalTime().Date;
        IsEditingSentDate = true;
    }

    [RelayCommand]
    private void CancelEditSentDate()
    {
        IsEditingSentDate = false;
    }

    [RelayCommand]
    private async Task SaveSentDateAsync()
    {
        if (Invoice == null || EditableSentDate == null)
            return;

        // The chosen day is stored as local noon converted to UTC, so offsets up to 12 hours keep
        // the same calendar day. At UTC−5 a chosen day becomes 17:00 UTC on that same day, while
        // local midnight would turn into 05:00 UTC.
        var localMidday = DateTime.SpecifyKind(((DateTime)EditableSentDate).Date.AddHours(12), DateTimeKind.Local);
        var utcSentDate = localMidday.ToUniversalTime();

        IsLoading = true;
        try
        {
            var command = new UpdateInvoiceSentDateCommand(Invoice.Id, utcSentDate);
            await _mediator.Send(command);
            IsEditingSentDate = false;
            await LoadInvoiceAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to update sent date: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void OpenEmailDialog()
    {
        if (Invoice == null)
            return;

        // Each time the dialog opens, its fields are reset from the customer and the saved
        // defaults, so edits from a cancelled attempt are lost.
        EmailTo = Invoice.CustomerEmail ?? string.Empty;
        EmailCc = _settingsService.InvoiceDefaultCc;
        EmailBcc = _settingsService.InvoiceDefaultBcc;
        EmailFrom = _settingsService.InvoiceFromEmail;
        EmailError = null;

        // TimesEmailed and AlreadyEmailedWarning are not among the properties LoadInvoiceAsync
        // raises, so they are refreshed here before the dialog shows.
        OnPropertyChanged(nameof(HasBeenEmailed));
        OnPropertyChanged(nameof(TimesEmailed));
        OnPropertyChanged(nameof(AlreadyEmailedWarning));

        IsEmailDialogOpen = true;
    }

    [RelayCommand]
    private async Task SendEmailAsync()
    {
        // A blank recipient makes the command do nothing, without setting an error.
        if (Invoice == null || string.IsNullOrWhiteSpace(EmailTo))
            return;

        IsSendingEmail = true;
        EmailError = null;

        try
        {
            // Addresses are trimmed, and blank CC or BCC fields are sent as null rather than as
            // empty strings.
            var command = new EmailInvoiceCommand(
                Invoice.Id,
                EmailTo.Trim(),
                string.IsNullOrWhiteSpace(EmailCc) ? null : EmailCc.Trim(),
                string.IsNullOrWhiteSpace(EmailBcc) ? null : EmailBcc.Trim());

            await _mediator.Send(command);

            // The CC and BCC entries become the new defaults only after a successful send, and
            // they are stored as typed, untrimmed.
            _settingsService.InvoiceDefaultCc = EmailCc;
            _settingsService.InvoiceDefaultBcc = EmailBcc;
            await _settingsService.SaveAsync();

            IsEmailDialogOpen = false;
            await LoadInvoiceAsync();
        }
        catch (Exception ex)
        {
            // Email errors go to EmailError rather than the shared error, so they appear inside
            // the dialog, which stays open for a retry.
            EmailError = $"Failed to send email: {ex.Message}";
        }
        finally
        {
            IsSendingEmail = false;
        }
    }

    [RelayCommand]
    private void CancelEmail()
    {
        IsEmailDialogOpen = false;
    }

    [RelayCommand]
    private async Task OpenRecordPaymentDialogAsync()
    {
        // The check uses the loaded invoice, but the dialog is then given a freshly queried copy,
        // so it starts from current payment figures.
        if (Invoice?.CanAcceptPayment != true)
            return;

        try
        {
            var query = new GetInvoiceByIdQuery(_invoiceId);
            var invoice = await _mediator.Send(query);
            if (invoice == null)
                return;

            // After a payment is recorded, the callback reloads this screen so amounts, status and
            // activity update.
            var vm = new RecordPaymentDialogViewModel(_mediator, _attachmentStorageService)
            {
                OnPaymentRecorded = async () => await LoadInvoiceAsync()
            };
            await vm.InitializeAsync(invoice);

            var window = new RecordPaymentWindow { DataContext = vm };
            // The dialog closes itself through this delegate, and the delegate is set only once
            // the window exists.
            vm.OnClose = () => window.Close();

            var lifetime = Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            var owner = lifetime?.MainWindow;
            // With a main window the dialog is modal and awaited; without one it opens modeless
            // and the method returns at once.
            if (owner != null)
            {
                await window.ShowDialog(owner);
            }
            else
            {
                window.Show();
            }
        }
        catch (Exception ex)
        {
            SetError($"Failed to open payment dialog: {ex.Message}");
        }
    }

    [RelayCommand]
    private async Task RevertToDraftAsync()
    {
        // Repeats the CanRevertToDraft check because the command can also be invoked when its
        // button is not shown.
        if (Invoice == null || !CanRevertToDraft)
            return;

        IsLoading = true;
        try
        {
            var command = new RevertToDraftCommand(Invoice.Id);
            await _mediator.Send(command);
            await LoadInvoiceAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to revert invoice: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void OpenVoidDialog()
    {
        if (Invoice?.CanVoid == true)
        {
            // The reason is cleared on opening so that text from an earlier attempt does not carry
            // over.
            VoidReason = string.Empty;
            IsVoidDialogOpen = true;
        }
    }

    [RelayCommand]
    private async Task ConfirmVoidAsync()
    {
        if (Invoice == null)
            return;

        IsLoading = true;

        try
        {
            // The reason is sent exactly as typed, and it may be empty.
            var command = new VoidInvoiceCommand(Invoice.Id, VoidReason);
            await _mediator.Send(command);
            IsVoidDialogOpen = false;
            await LoadInvoiceAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to void invoice: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void CancelVoid()
    {
        IsVoidDialogOpen = false;
        // Clearing here as well as on opening keeps a cancelled reason from lingering in the bound
        // text box.
        VoidReason = string.Empty;
    }

    [ObservableProperty]
    private bool _isGeneratingPdf;

    /// <summary>
    /// Supplied by the view to ask where to save; it returns null or an empty string when the user
    /// cancels.
    /// </summary>
    public Func<string, Task<string?>>? RequestSaveFilePath { get; set; }

    [RelayCommand]
    private async Task DownloadPdfAsync()
    {
        if (Invoice == null)
            return;

        try
        {
            IsGeneratingPdf = true;

            var suggestedFileName = FileNameHelper.BuildSafeFileName(new[] { "Invoice", Invoice.InvoiceNumber }, "-", ".pdf");
            var filePath = RequestSaveFilePath != null
                ? await RequestSaveFilePath(suggestedFileName)
                : GetDefaultFilePath(suggestedFileName);

            // A cancelled save returns here, and the finally block still resets IsGeneratingPdf.
            if (string.IsNullOrEmpty(filePath))
                return;

            await _pdfService.SaveInvoicePdfAsync(Invoice.Id, filePath);
        }
        catch (Exception ex)
        {
            SetError($"Failed to generate PDF: {ex.Message}");
        }
        finally
        {
            IsGeneratingPdf = false;
        }
    }

    /// <summary>
    /// Used only when no save-path delegate is set: the file goes straight to the user's Documents
    /// folder under the suggested name.
    /// </summary>
    private static string GetDefaultFilePath(string fileName) =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), fileName);

    [RelayCommand]
    private async Task PrintAsync()
    {
        if (Invoice == null)
            return;

        try
        {
            IsGeneratingPdf = true;

            // The invoice number is sanitized before going into the temp file name, so characters
            // not allowed in paths cannot break the save.
            var tempPath = FileNameHelper.GetSafeTempFilePath("Invoice-" + FileNameHelper.SanitizeFileName(Invoice.InvoiceNumber), ".pdf");
            await _pdfService.SaveInvoicePdfAsync(Invoice.Id, tempPath);

            // Shell execution opens the PDF with the system's default handler for the file type;
            // the code does not send it to a printer itself.
            Process.Start(new ProcessStartInfo(tempPath) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            SetError($"Failed to print: {ex.Message}");
        }
        finally
        {
            IsGeneratingPdf = false;
        }
    }
}
