/*
 * Wraps one invoice list row as a bindable object. The DTO constructor copies list data into
 * observable fields, and computed properties turn those fields into currency, date, initials,
 * due-status and permission values for display. Computed properties have no backing fields, so the
 * partial change handlers raise PropertyChanged for each derived name whenever a source field
 * changes, which keeps bindings current. Row commands do no work themselves: they pass this
 * instance to callbacks assigned by the owner and do nothing when a callback is unset.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Invoices.DTOs;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Desktop.ViewModels.Invoices;

/// <summary>
///     ViewModel representing a single invoice in a list.
/// </summary>
public partial class InvoiceItemViewModel : ViewModelBase
{
    #region Observable Properties

    [ObservableProperty] private Guid _id;

    [ObservableProperty] private Guid _customerId;

    [ObservableProperty] private string _customerName = string.Empty;

    [ObservableProperty] private string _invoiceNumber = string.Empty;

    [ObservableProperty] private DateTime _issueDate;

    [ObservableProperty] private DateTime _dueDate;

    /// <summary>
    /// Status drives the due text and every action flag, and its change handler re-notifies eight
    /// dependent properties.
    /// </summary>
    [ObservableProperty] private InvoiceStatus _status;

    /// <summary>
    /// StatusDisplayName and StatusColor are taken from the DTO as given and are not recomputed
    /// when Status changes.
    /// </summary>
    [ObservableProperty] private string _statusDisplayName = string.Empty;

    [ObservableProperty] private string _statusColor = string.Empty;

    [ObservableProperty] private decimal _total;

    [ObservableProperty] private decimal _amountDue;

    [ObservableProperty] private decimal _amountPaid;

    [ObservableProperty] private bool _isOverdue;

    [ObservableProperty] private DateTime? _sentDate;

    [ObservableProperty] private DateTime? _paidDate;

    /// <summary>
    /// When true, the status text reads "Emailed" and StatusDateText prefers EmailedDate. The DTO
    /// constructor sets neither this nor EmailedDate, so they keep their defaults unless assigned
    /// afterwards.
    /// </summary>
    [ObservableProperty] private bool _hasBeenEmailed;

    [ObservableProperty] private DateTime? _emailedDate;

    [ObservableProperty] private DateTime _modifiedAt;

    [ObservableProperty] private bool _hasAttachments;

    [ObservableProperty] private int _attachmentCount;

    [ObservableProperty] private string? _checkNumberSummary;

    [ObservableProperty] private bool _isSelected;

    #endregion

    #region Computed Properties

    /// <summary>
    /// "C" formats with the current culture's currency symbol and decimals; under en-US, 1234.5
    /// becomes $1,234.50.
    /// </summary>
    public string FormattedTotal => Total.ToString("C");
    public string FormattedAmountDue => AmountDue.ToString("C");
    public string FormattedAmountPaid => AmountPaid.ToString("C");
    public bool HasPayments => AmountPaid > 0;

    public string FormattedIssueDate => IssueDate.ToString("MMM dd, yyyy");

    public string FormattedDueDate => DueDate.ToString("MMM dd, yyyy");

    /// <summary>
    /// Sent and emailed dates are converted to local time and use a single-digit day, while issue,
    /// due and paid dates are formatted as stored with a two-digit day.
    /// </summary>
    public string FormattedSentDate => SentDate?.ToLocalTime().ToString("MMM d, yyyy") ?? string.Empty;
    public string FormattedPaidDate => PaidDate?.ToString("MMM dd, yyyy") ?? string.Empty;
    public string FormattedEmailedDate => EmailedDate?.ToLocalTime().ToString("MMM d, yyyy h:mm tt") ?? string.Empty;

    public string StatusDetailText => HasBeenEmailed ? "Emailed" : StatusDisplayName;

    /// <summary>
    /// The emailed timestamp wins only when both the flag and the date are present; otherwise the
    /// sent date is used; otherwise the text is empty.
    /// </summary>
    public string StatusDateText
    {
        get
        {
            if (HasBeenEmailed && EmailedDate.HasValue)
                return EmailedDate.Value.ToLocalTime().ToString("MMM d, yyyy h:mm tt");

            return SentDate.HasValue
                ? SentDate.Value.ToLocalTime().ToString("MMM d, yyyy")
                : string.Empty;
        }
    }

    /// <summary>
    /// This can be true while StatusDateText is empty, when HasBeenEmailed is set but neither
    /// EmailedDate nor SentDate has a value.
    /// </summary>
    public bool HasStatusDate => SentDate.HasValue || HasBeenEmailed;

    /// <summary>
    /// "Acme  Supply Co" splits without empty entries into three parts and gives "AS". The single
    /// word "Acme" gives "AC", a one-letter name gives that letter uppercased, and a blank name
    /// gives "?".
    /// </summary>
    public string CustomerInitials
    {
        get
        {
            if (string.IsNullOrWhiteSpace(CustomerName))
                return "?";

            var parts = CustomerName.Split(' ', StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length >= 2)
                return $"{parts[0][0]}{parts[1][0]}".ToUpper();

            return CustomerName.Length >= 2 ? CustomerName[..2].ToUpper() : CustomerName.ToUpper();
        }
    }

    public bool HasAmountDue => AmountDue > 0;

    /// <summary>
    /// Only date parts are compared, so time of day is ignored, and a due date two days past gives
    /// -2. It reads DateTime.Today on every get, so the value shifts at midnight without any change
    /// notification.
    /// </summary>
    public int DaysUntilDue => (DueDate.Date - DateTime.Today).Days;

    /// <summary>
    /// A value of -1 gives "1 day overdue", -3 gives "3 days overdue", 0 gives "Due today", 1 gives
    /// "Due tomorrow" and 5 gives "Due in 5 days". Paid and cancelled invoices show nothing.
    /// </summary>
    public string DueStatusText
    {
        get
        {
            if (Status == InvoiceStatus.Paid || Status == InvoiceStatus.Cancelled)
                return string.Empty;

            var days = DaysUntilDue;

            if (days < 0)
                return $"{Math.Abs(days)} day{(Math.Abs(days) == 1 ? "" : "s")} overdue";
            if (days == 0)
                return "Due today";
            if (days == 1)
                return "Due tomorrow";

            return $"Due in {days} days";
        }
    }

    #endregion

    #region Actions & Events

    /// <summary>
    /// The owning view model assigns these callbacks. Each command passes this row so the owner
    /// knows which invoice to act on. Print is a Func returning Task so its command can await the
    /// owner's work.
    /// </summary>
    public Action<InvoiceItemViewModel>? OnSelected { get; set; }
    public Action<InvoiceItemViewModel>? OnEditRequested { get; set; }
    public Action<InvoiceItemViewModel>? OnDeleteRequested { get; set; }
    public Action<InvoiceItemViewModel>? OnViewRequested { get; set; }
    public Action<InvoiceItemViewModel>? OnMarkSentRequested { get; set; }
    public Action<InvoiceItemViewModel>? OnRecordPaymentRequested { get; set; }
    public Action<InvoiceItemViewModel>? OnVoidRequested { get; set; }
    public Func<InvoiceItemViewModel, Task>? OnPrintRequested { get; set; }
    public Action<InvoiceItemViewModel>? OnCreateRecurringRequested { get; set; }

    /// <summary>
    /// CanSend, EditActionText and IsViewOnly compare Status directly, while the other three
    /// delegate to InvoiceStatus extension methods.
    /// </summary>
    public bool CanSend => Status == InvoiceStatus.Draft;
    public string EditActionText => Status == InvoiceStatus.Paid ? "View Invoice" : "Edit Invoice";
    public bool IsViewOnly => Status == InvoiceStatus.Paid;
    public bool CanAcceptPayment => Status.CanAcceptPayment();
    public bool CanVoid => Status.CanCancel();
    public bool CanEdit => Status.CanEdit();

    #endregion

    #region Constructors

    public InvoiceItemViewModel()
    {
    }

    /// <summary>
    /// Assignments go through the generated properties, so each change handler below also runs
    /// here. IsSelected, HasBeenEmailed and EmailedDate keep their defaults.
    /// </summary>
    public InvoiceItemViewModel(InvoiceListItemDto dto)
    {
        Id = dto.Id;
        CustomerId = dto.CustomerId;
        CustomerName = dto.CustomerName;
        InvoiceNumber = dto.InvoiceNumber;
        IssueDate = dto.IssueDate;
        DueDate = dto.DueDate;
        Status = dto.Status;
        StatusDisplayName = dto.StatusDisplayName;
        StatusColor = dto.StatusColor;
        Total = dto.Total;
        AmountDue = dto.AmountDue;
        AmountPaid = dto.AmountPaid;
        IsOverdue = dto.IsOverdue;
        SentDate = dto.SentDate;
        PaidDate = dto.PaidDate;
        ModifiedAt = dto.ModifiedAt;
        HasAttachments = dto.HasAttachments;
        AttachmentCount = dto.AttachmentCount;
        CheckNumberSummary = dto.CheckNumberSummary;
    }

    #endregion

    #region Property Change Handlers

    /// <summary>
    /// The generated partial hooks run after the field changes. Any new computed property must have
    /// its name added to the handler of every field it reads, or bindings to it will go stale.
    /// </summary>
    partial void OnCustomerNameChanged(string value)
    {
        OnPropertyChanged(nameof(CustomerInitials));
    }

    partial void OnIssueDateChanged(DateTime value)
    {
        OnPropertyChanged(nameof(FormattedIssueDate));
    }

    partial void OnDueDateChanged(DateTime value)
    {
        OnPropertyChanged(nameof(FormattedDueDate));
        OnPropertyChanged(nameof(DaysUntilDue));
        OnPropertyChanged(nameof(DueStatusText));
    }

    /// <summary>
    /// The status gates the due text, the action flags, the edit label and the status detail text,
    /// so all eight are re-notified together.
    /// </summary>
    partial void OnStatusChanged(InvoiceStatus oldValue, InvoiceStatus newValue)
    {
        OnPropertyChanged(nameof(DueStatusText));
        OnPropertyChanged(nameof(CanSend));
        OnPropertyChanged(nameof(CanAcceptPayment));
        OnPropertyChanged(nameof(CanVoid));
        OnPropertyChanged(nameof(CanEdit));
        OnPropertyChanged(nameof(StatusDetailText));
        OnPropertyChanged(nameof(EditActionText));
        OnPropertyChanged(nameof(IsViewOnly));
    }

    partial void OnTotalChanged(decimal value)
    {
        OnPropertyChanged(nameof(FormattedTotal));
    }

    partial void OnAmountDueChanged(decimal value)
    {
        OnPropertyChanged(nameof(FormattedAmountDue));
        OnPropertyChanged(nameof(HasAmountDue));
    }

    partial void OnAmountPaidChanged(decimal value)
    {
        OnPropertyChanged(nameof(FormattedAmountPaid));
        OnPropertyChanged(nameof(HasPayments));
    }

    partial void OnSentDateChanged(DateTime? value)
    {
        OnPropertyChanged(nameof(FormattedSentDate));
        OnPropertyChanged(nameof(StatusDateText));
        OnPropertyChanged(nameof(HasStatusDate));
    }

    partial void OnPaidDateChanged(DateTime? value)
    {
        OnPropertyChanged(nameof(FormattedPaidDate));
    }

    partial void OnHasBeenEmailedChanged(bool value)
    {
        OnPropertyChanged(nameof(StatusDetailText));
        OnPropertyChanged(nameof(StatusDateText));
        OnPropertyChanged(nameof(HasStatusDate));
    }

    /// <summary>
    /// HasStatusDate is not raised here because it reads only SentDate and HasBeenEmailed.
    /// </summary>
    partial void OnEmailedDateChanged(DateTime? value)
    {
        OnPropertyChanged(nameof(FormattedEmailedDate));
        OnPropertyChanged(nameof(StatusDateText));
    }

    #endregion

    #region Command Handlers

    /// <summary>
    /// Each RelayCommand method generates a bindable command named after the method, such as
    /// SelectCommand.
    /// </summary>
    [RelayCommand]
    private void Select()
    {
        OnSelected?.Invoke(this);
    }

    [RelayCommand]
    private void Edit()
    {
        OnEditRequested?.Invoke(this);
    }

    [RelayCommand]
    private void Delete()
    {
        OnDeleteRequested?.Invoke(this);
    }

    [RelayCommand]
    private void View()
    {
        OnViewRequested?.Invoke(this);
    }

    [RelayCommand]
    private void MarkSent()
    {
        OnMarkSentRequested?.Invoke(this);
    }

    [RelayCommand]
    private void RecordPayment()
    {
        OnRecordPaymentRequested?.Invoke(this);
    }

    [RelayCommand]
    private void Void()
    {
        OnVoidRequested?.Invoke(this);
    }

    /// <summary>
    /// The generated command is PrintCommand, without the Async suffix. Awaiting keeps the command
    /// running until the callback's task completes, and it finishes at once when no callback is
    /// set.
    /// </summary>
    [RelayCommand]
    private async Task PrintAsync()
    {
        if (OnPrintRequested != null)
            await OnPrintRequested(this);
    }

    [RelayCommand]
    private void CreateRecurring()
    {
        OnCreateRecurringRequested?.Invoke(this);
    }

    #endregion
}
