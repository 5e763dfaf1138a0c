using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Application.Billing.DTOs;
using RenlaRa.Domain.Scheduling;
using RenlaRa.Domain.Billing;

namespace RenlaRa.Desktop.ViewModels.Bills;

/// <summary>
/// Per-item presentation model for a bill reminder in the reminder list.
/// Wraps a <see cref="BillReminderDto"/> and adds display-only helpers such as
/// amount and due-date labels.  No database is accessed here.
/// </summary>
public partial class BillReminderItemViewModel(BillReminderDto dto) : ViewModelBase
{
    /// <summary>
    /// The wrapped DTO is never replaced, so every display property reflects the data at
    /// construction time; a refreshed bill needs a new item view model.
    /// </summary>
    private readonly BillReminderDto _dto = dto;

    /// <summary>
    /// Selection is the only mutable state on this item and raises change notifications through the
    /// generated IsSelected property; every other property is read from the DTO and raises no
    /// notifications.
    /// </summary>
    [ObservableProperty] private bool _isSelected;

    // ── Computed display properties ────────────────────────────────────────

    /// <summary>Unique identifier for the underlying bill reminder.</summary>
    public Guid Id => _dto.Id;

    /// <summary>Display name of the payee described by this reminder.</summary>
    public string Payee => _dto.Payee;

    /// <summary>Estimated amount to pay per period, as stored in the reminder schedule.</summary>
    public decimal EstimatedAmount => _dto.EstimatedAmount;

    /// <summary>Currency code in which the amount is denominated.</summary>
    public string CurrencyCode => _dto.CurrencyCode;

    /// <summary>True when the user has indicated that the amount may vary each cycle.</summary>
    public bool AmountVaries => _dto.AmountVaries;

    /// <summary>Total amount already recorded as paid in the current billing cycle.</summary>
    public decimal AmountPaidThisCycle => _dto.AmountPaidThisCycle;

    /// <summary>Remaining balance for the current billing cycle after confirmed payments.</summary>
    public decimal AmountRemainingThisCycle => _dto.AmountRemainingThisCycle;

    /// <summary>True when this cycle has at least one recorded payment but some balance still remains.</summary>
    public bool IsPartiallyPaid => _dto.IsPartiallyPaid;

    /// <summary>
    /// Primary amount label shown in the list.
    /// Full amount normally; remaining balance when the current cycle is partially paid.
    /// </summary>
    public string AmountDisplay =>
        IsPartiallyPaid
            ? $"{Math.Abs(AmountRemainingThisCycle):C} remaining"
            : (AmountVaries
                ? $"~{Math.Abs(EstimatedAmount):C}"
                : $"{Math.Abs(EstimatedAmount):C}");

    /// <summary>Total scheduled amount for the current cycle.</summary>
    public string TotalDisplay =>
        AmountVaries
            ? $"~{Math.Abs(EstimatedAmount):C}"
            : $"{Math.Abs(EstimatedAmount):C}";

    /// <summary>Amount already recorded as paid in the current billing cycle.</summary>
    public string PaidDisplay =>
        $"{Math.Abs(AmountPaidThisCycle):C}";

    /// <summary>Outstanding balance for the current billing cycle.</summary>
    public string BalanceDisplay =>
        $"{Math.Abs(AmountRemainingThisCycle):C}";

    /// <summary>True when no confirmed payment has been recorded for the current cycle.</summary>
    public bool HasNoPaymentsThisCycle => AmountPaidThisCycle == 0m;

    /// <summary>Human-readable label for the reminder frequency, e.g. "Monthly".</summary>
    public string FrequencyDisplayName => _dto.FrequencyDisplayName;

    /// <summary>Raw frequency enum value of the reminder schedule.</summary>
    public ScheduleFrequency Frequency => _dto.Frequency;

    /// <summary>Next date on which this bill is expected to fall due.</summary>
    public DateOnly NextDueDate => _dto.NextDueDate;

    /// <summary>
    /// Friendly display string for the next due date.
    /// Uses "Today", "Tomorrow", a weekday name, or "MMM d" for dates further out.
    /// </summary>
    public string NextDueDateDisplay => FormatDueDate(_dto.NextDueDate, _dto.DaysUntilDue);

    /// <summary>Number of calendar days until the next due date (negative when overdue).</summary>
    public int DaysUntilDue => _dto.DaysUntilDue;

    /// <summary>Number of calendar days past the due date when overdue; zero otherwise.</summary>
    public int DaysOverdue => _dto.DaysOverdue;

    /// <summary>
    /// Human-readable overdue/due-today/due-soon label suitable for a badge,
    /// e.g. "Due in 3 days", "3 days overdue", or "Due today".
    /// </summary>
    public string DueStatusDisplay => FormatDueStatus(_dto.DaysUntilDue, _dto.DaysOverdue);

    /// <summary>Current lifecycle status of this bill.</summary>
    public BillStatus Status => _dto.Status;

    /// <summary>Friendly display string for <see cref="Status" />.</summary>
    public string StatusDisplayName => _dto.StatusDisplayName;

    /// <summary>True when the next due date has passed without settlement.</summary>
    public bool IsOverdue => _dto.IsOverdue;

    /// <summary>True when the next due date falls on today.</summary>
    public bool IsDueToday => _dto.IsDueToday;

    /// <summary>True when the bill's status is due soon.</summary>
    public bool IsDueSoon => _dto.Status == BillStatus.DueSoon;

    /// <summary>True when this reminder is currently active.</summary>
    public bool IsActive => _dto.IsActive;

    /// <summary>True when this bill is configured for automatic payment.</summary>
    public bool IsAutoPay => _dto.IsAutoPay;

    /// <summary>True when this bill is a business/work expense rather than a personal one.</summary>
    public bool IsBusiness => _dto.IsBusiness;

    /// <summary>Optional URL at which this bill can be paid externally.</summary>
    public string? PaymentUrl => _dto.PaymentUrl;

    /// <summary>Optional free-text notes attached to this bill reminder.</summary>
    public string? Notes => _dto.Notes;

    /// <summary>How many days before the due date the reminder is raised.</summary>
    public int ReminderDaysBefore => _dto.ReminderDaysBefore;

    /// <summary>Name of the account inferred for this bill when available, otherwise null.</summary>
    public string? SuggestedAccountName => _dto.SuggestedAccountName;

    /// <summary>Name of the category inferred for this bill when available, otherwise null.</summary>
    public string? SuggestedCategoryName => _dto.SuggestedCategoryName;

    /// <summary>Total number of recorded payments for this bill.</summary>
    public int PaymentCount => _dto.PaymentCount;

    /// <summary>Number of recorded payments made on time.</summary>
    public int OnTimePayments => _dto.OnTimePayments;

    /// <summary>Number of recorded payments made late.</summary>
    public int LatePayments => _dto.LatePayments;

    /// <summary>Date of the most recent recorded payment for this bill, or null when unpaid.</summary>
    public DateOnly? LastPaidDate => _dto.LastPaidDate;

    /// <summary>Human-readable note shown while a recently paid bill is waiting for its next due date.</summary>
    public string? CycleCompletionNote =>
        LastPaidDate is { } paidOn && HasNoPaymentsThisCycle &&
        DateOnly.FromDateTime(DateTime.Today).DayNumber - paidOn.DayNumber is >= 0 and <= 30
            ? $"Last paid on {paidOn:MMM d} • next due {NextDueDate:MMM d}"
            : null;

    /// <summary>True when this card should show the cycle-completion note.</summary>
    public bool HasCycleCompletionNote => CycleCompletionNote is not null;

    // ── Commands raised back to the parent screen ─────────────────────────

    /// <summary>Invoked when the item is selected so the parent screen can open a detail view.</summary>
    public Action<BillReminderItemViewModel>? OnSelected { get; set; }

    /// <summary>Invoked when the user requests that this reminder be edited.</summary>
    public Action<BillReminderItemViewModel>? OnEditRequested { get; set; }

    /// <summary>Invoked when the user marks this bill paid from the list.</summary>
    public Action<BillReminderItemViewModel>? OnMarkPaidRequested { get; set; }

    /// <summary>Invoked when the user pauses or resumes this bill from the list.</summary>
    public Action<BillReminderItemViewModel>? OnTogglePauseRequested { get; set; }

    /// <summary>Invoked when the user requests that this reminder be deleted.</summary>
    public Action<BillReminderItemViewModel>? OnDeleteRequested { get; set; }

    /// <summary>Invoked when the user requests to view this reminder's history.</summary>
    public Action<BillReminderItemViewModel>? OnViewHistoryRequested { get; set; }

    /// <summary>
    /// Each request method invokes its callback through a null-conditional call, so an item whose
    /// parent screen has not assigned a handler ignores the click instead of throwing.
    /// </summary>
    public void Select() => OnSelected?.Invoke(this);

    /// <summary>Raised by the UI when the user requests to edit this reminder.</summary>
    public void RequestEdit() => OnEditRequested?.Invoke(this);

    /// <summary>Raised by the UI when the user marks this bill paid from the list.</summary>
    public void RequestMarkPaid() => OnMarkPaidRequested?.Invoke(this);

    /// <summary>Raised by the UI when the user pauses or resumes this bill from the list.</summary>
    public void RequestTogglePause() => OnTogglePauseRequested?.Invoke(this);

    /// <summary>Raised by the UI when the user requests to delete this reminder.</summary>
    public void RequestDelete() => OnDeleteRequested?.Invoke(this);

    /// <summary>Raised by the UI when the user requests to view this reminder's history.</summary>
    public void RequestViewHistory() => OnViewHistoryRequested?.Invoke(this);

    /// <summary>Underlying DTO, exposed so other view models can read the full record without an extra query.</summary>
    public BillReminderDto GetDto() => _dto;

    // ── Helpers ────────────────────────────────────────────────────────────

    private static string FormatDueDate(DateOnly dueDate, int daysUntilDue) =>
        daysUntilDue switch
        {
            < 0 => dueDate.ToString("MMM d"),
            0 => "Today",
            1 => "Tomorrow",
            _ when daysUntilDue <= 7 => dueDate.ToString("dddd"),
            _ => dueDate.ToString("MMM d")
        };

    /// <summary>
    /// The sign of daysUntilDue decides between the overdue and upcoming wording, while the overdue
    /// count comes from daysOverdue, so the two inputs are expected to agree. For example,
    /// daysUntilDue -3 with daysOverdue 3 gives "3 days overdue", and daysOverdue 1 drops the
    /// plural "s" to give "1 day overdue". Upcoming values above one always use the plural form,
    /// such as "Due in 5 days", because 0 and 1 are matched first.
    /// </summary>
    private static string FormatDueStatus(int daysUntilDue, int daysOverdue) =>
        daysUntilDue < 0
            ? $"{daysOverdue} day{(daysOverdue == 1 ? "" : "s")} overdue"
            : daysUntilDue switch
            {
                0 => "Due today",
                1 => "Due tomorrow",
                _ => $"Due in {daysUntilDue} days"
            };
}
