/*
 * Wraps one scheduled-transaction DTO for display. Most properties read straight from it, and a
 * few are derived: the absolute amount, the account label and a relative due-date text. The DTO is
 * set once at construction, so every property reflects that snapshot, and a changed schedule needs
 * a new item. Selection is the only mutable observable state. The Request methods do no work
 * themselves: each invokes a callback that the owner assigns, and does nothing if that callback is
 * unset.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Scheduled;

public partial class ScheduledTransactionItemViewModel : ViewModelBase
{
    private readonly RenlaRa.Application.Scheduling.DTOs.ScheduledTransactionDto _dto;

    public ScheduledTransactionItemViewModel(RenlaRa.Application.Scheduling.DTOs.ScheduledTransactionDto dto)
    {
        _dto = dto;
    }

    public Guid Id => _dto.Id;
    public string Payee => _dto.Payee;
    public decimal Amount => _dto.Amount;
    public decimal AbsoluteAmount => Math.Abs(_dto.Amount);
    public string CurrencyCode => _dto.CurrencyCode;
    public string AccountName => _dto.AccountName;
    /// <summary>
    /// Same rule as AccountOption.Display: Checking with last four 1234 gives Checking ••1234,
    /// while a null or empty last four gives the name alone.
    /// </summary>
    public string AccountDisplay => !string.IsNullOrEmpty(_dto.AccountLastFour) ? $"{_dto.AccountName} ••{_dto.AccountLastFour}" : _dto.AccountName;
    public string CategoryName => _dto.CategoryName;
    public string CategoryFullPath => _dto.CategoryFullPath;
    public string Memo => _dto.Memo;
    public string FrequencyDisplayName => _dto.FrequencyDisplayName;
    public RenlaRa.Domain.Scheduling.ScheduleFrequency Frequency => _dto.Frequency;
    public DateOnly NextDueDate => _dto.NextDueDate;
    /// <summary>
    /// Built from the DTO's precomputed day count rather than today's date, so the text is only as
    /// current as the DTO.
    /// </summary>
    public string NextDueDateDisplay => FormatDueDate(_dto.NextDueDate, _dto.DaysUntilDue);
    public int DaysUntilDue => _dto.DaysUntilDue;
    public bool IsActive => _dto.IsActive;
    /// <summary>
    /// IsPaused and IsIncome are plain negations, so either sense can be bound directly.
    /// </summary>
    public bool IsPaused => !_dto.IsActive;
    public bool IsExpense => _dto.IsExpense;
    public bool IsIncome => !_dto.IsExpense;
    public bool IsOverdue => _dto.IsOverdue;
    public bool IsDueToday => _dto.IsDueToday;
    public bool IsBusiness => _dto.IsBusiness;
    public bool AutoPost => _dto.AutoPost;
    public int DaysInAdvance => _dto.DaysInAdvance;
    public int GeneratedCount => _dto.GeneratedCount;
    public int? RemainingOccurrences => _dto.RemainingOccurrences;

    /// <summary>
    /// Generates an IsSelected property with change notification; setting it does not call
    /// OnSelected.
    /// </summary>
    [ObservableProperty]
    private bool _isSelected;

    public Action<ScheduledTransactionItemViewModel>? OnSelected { get; set; }
    public Action<ScheduledTransactionItemViewModel>? OnEditRequested { get; set; }
    public Action<ScheduledTransactionItemViewModel>? OnSkipRequested { get; set; }
    public Action<ScheduledTransactionItemViewModel>? OnTogglePauseRequested { get; set; }
    public Action<ScheduledTransactionItemViewModel>? OnDeleteRequested { get; set; }
    public Action<ScheduledTransactionItemViewModel>? OnPostNowRequested { get; set; }

    public void Select() => OnSelected?.Invoke(this);
    public void RequestEdit() => OnEditRequested?.Invoke(this);
    public void RequestSkip() => OnSkipRequested?.Invoke(this);
    public void RequestTogglePause() => OnTogglePauseRequested?.Invoke(this);
    public void RequestDelete() => OnDeleteRequested?.Invoke(this);
    public void RequestPostNow() => OnPostNowRequested?.Invoke(this);

    public RenlaRa.Application.Scheduling.DTOs.ScheduledTransactionDto GetDto() => _dto;

    private static string FormatDueDate(DateOnly dueDate, int daysUntilDue)
    {
        // Negative counts read as overdue: -3 gives Overdue (3 days), and -1 also says days.
        if (daysUntilDue < 0)
            return $"Overdue ({Math.Abs(daysUntilDue)} days)";
        if (daysUntilDue == 0)
            return "Today";
        if (daysUntilDue == 1)
            return "Tomorrow";
        // From 2 to 7 days ahead the weekday name is shown, such as Friday; further out it shows
        // month and day, such as Mar 5, both in the current culture.
        if (daysUntilDue <= 7)
            return dueDate.ToString("dddd");
        return dueDate.ToString("MMM d");
    }
}
