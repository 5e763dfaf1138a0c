/*
 * Backs a dialog that creates a new scheduled transaction or edits an existing one, and sends the
 * result through MediatR as a create or update command. The constructor starts loading accounts
 * and categories without waiting for them. LoadForEdit can therefore run before or after that load
 * finishes, so it keeps the account and category ids it needs for the load to resolve later. The
 * visibility flags, which depend on the selected frequency, decide which recurrence fields
 * SaveAsync sends. Saving runs Validate first, then reports success through OnSaved or shows the
 * failure in ValidationError.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Categories.Queries.GetAllCategories;
using RenlaRa.Application.Scheduling.Commands.CreateScheduledTransaction;
using RenlaRa.Application.Scheduling.Commands.UpdateScheduledTransaction;
using RenlaRa.Application.Scheduling.DTOs;
using RenlaRa.Desktop.Controls;
using RenlaRa.Domain.Scheduling;

namespace RenlaRa.Desktop.ViewModels.Scheduled;

public partial class ScheduledTransactionDialogViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    /// <summary>
    /// Set only by LoadForEdit; when it has a value the dialog is editing and SaveAsync sends an
    /// update instead of a create.
    /// </summary>
    private Guid? _editingId;
    /// <summary>
    /// Kept so LoadOptionsAsync can select the edited account if the accounts arrive after
    /// LoadForEdit has run.
    /// </summary>
    private Guid? _editingAccountId;

    /// <summary>
    /// Filled by LoadOptionsAsync. Category lists get a leading "(None)" entry with a null id.
    /// </summary>
    public ObservableCollection<AccountOption> Accounts { get; } = [];
    public ObservableCollection<CategoryOption> Categories { get; } = [];
    public ObservableCollection<CategoryLookupItemWrapper> CategoryItems { get; } = [];

    [ObservableProperty]
    private AccountOption? _selectedAccount;
    [ObservableProperty]
    private CategoryOption? _selectedCategory;
    [ObservableProperty]
    private Guid? _selectedCategoryId;
    [ObservableProperty]
    private string _payee = string.Empty;
    [ObservableProperty]
    private decimal _amount;
    [ObservableProperty]
    private bool _isOutflow = true;
    [ObservableProperty]
    private string? _memo;
    [ObservableProperty]
    private bool _isBusiness;

    public bool IsEditing => _editingId.HasValue;
    public string Title => IsEditing ? "Edit Scheduled Transaction" : "Create Scheduled Transaction";

    public ObservableCollection<FrequencyOption> Frequencies { get; } = new()
    {
        new FrequencyOption(ScheduleFrequency.Daily, "Daily"),
        new FrequencyOption(ScheduleFrequency.Weekly, "Weekly"),
        new FrequencyOption(ScheduleFrequency.BiWeekly, "Every 2 Weeks"),
        new FrequencyOption(ScheduleFrequency.Monthly, "Monthly"),
        new FrequencyOption(ScheduleFrequency.Quarterly, "Quarterly"),
        new FrequencyOption(ScheduleFrequency.Annually, "Annually")
    };

    [ObservableProperty]
    private FrequencyOption? _selectedFrequency;

    [ObservableProperty]
    private int _interval = 1;
    [ObservableProperty]
    private DateTime? _startDate = DateTime.Today;
    [ObservableProperty]
    private EndConditionType _endCondition = EndConditionType.Never;
    [ObservableProperty]
    private DateTime? _endDate;
    [ObservableProperty]
    private int _endAfterOccurrences = 12;

    // Monthly options
    [ObservableProperty]
    private MonthlyDayType _monthlyDayType = MonthlyDayType.DayOfMonth;
    [ObservableProperty]
    private int _dayOfMonth = 1;
    [ObservableProperty]
    private DayOfWeek _dayOfWeek = DayOfWeek.Monday;
    [ObservableProperty]
    private int _weekOrdinal = 1;
    public ObservableCollection<WeekOrdinalOption> WeekOrdinals { get; } = new()
    {
        new WeekOrdinalOption(1, "1st"),
        new WeekOrdinalOption(2, "2nd"),
        new WeekOrdinalOption(3, "3rd"),
        new WeekOrdinalOption(4, "4th"),
        new WeekOrdinalOption(-1, "Last")
    };
    public ObservableCollection<DayOfWeekOption> DaysOfWeek { get; } = new()
    {
        new DayOfWeekOption(DayOfWeek.Sunday, "Sunday"),
        new DayOfWeekOption(DayOfWeek.Monday, "Monday"),
        new DayOfWeekOption(DayOfWeek.Tuesday, "Tuesday"),
        new DayOfWeekOption(DayOfWeek.Wednesday, "Wednesday"),
        new DayOfWeekOption(DayOfWeek.Thursday, "Thursday"),
        new DayOfWeekOption(DayOfWeek.Friday, "Friday"),
        new DayOfWeekOption(DayOfWeek.Saturday, "Saturday")
    };

    // Options
    [ObservableProperty]
    private bool _autoPost;
    [ObservableProperty]
    private int _daysInAdvance = 3;

    // UI State
    [ObservableProperty]
    private string? _validationError;
    [ObservableProperty]
    private bool _isSaving;

    /// <summary>
    /// Quarterly shares the monthly day options; a null frequency makes this and ShowWeeklyOptions
    /// false.
    /// </summary>
    public bool ShowMonthlyOptions => SelectedFrequency?.Frequency is ScheduleFrequency.Monthly or ScheduleFrequency.Quarterly;
    public bool ShowWeeklyOptions => SelectedFrequency?.Frequency is ScheduleFrequency.Weekly or ScheduleFrequency.BiWeekly;
    /// <summary>
    /// Also true when no frequency is selected, because null is not equal to BiWeekly.
    /// </summary>
    public bool ShowIntervalOption => SelectedFrequency?.Frequency != ScheduleFrequency.BiWeekly;

    /// <summary>
    /// Derived from ValidationError, which Validate and the load and save failure paths set.
    /// </summary>
    public bool IsValid => string.IsNullOrEmpty(ValidationError);

    /// <summary>
    /// Raised by SaveAsync only after the mediator command completes without throwing.
    /// </summary>
    public Action? OnSaved { get; set; }
    public Action? OnCancelled { get; set; }

    public ScheduledTransactionDialogViewModel(IMediator mediator)
    {
        _mediator = mediator;
        // Index 3 is Monthly in Frequencies, so reordering that list changes the default.
        SelectedFrequency = Frequencies[3]; // Monthly
        // Fire and forget async load
        _ = LoadOptionsAsync();
    }

    /// <summary>
    /// Raises the three Show* flags because they are computed from SelectedFrequency. Choosing
    /// BiWeekly forces Interval to 2, and switching away from it leaves Interval unchanged.
    /// </summary>
    partial void OnSelectedFrequencyChanged(FrequencyOption? value)
    {
        OnPropertyChanged(nameof(ShowMonthlyOptions));
        OnPropertyChanged(nameof(ShowWeeklyOptions));
        OnPropertyChanged(nameof(ShowIntervalOption));
        if (value?.Frequency == ScheduleFrequency.BiWeekly)
            Interval = 2;
    }

    private async Task LoadOptionsAsync()
    {
        try
        {
            var accounts = await _mediator.Send(new GetAllAccountsQuery(IncludeClosed: false));
            // Closed accounts are filtered again by Status, on top of IncludeClosed: false.
            foreach (var a in accounts.Where(a => a.Status != "Closed"))
                Accounts.Add(new AccountOption(a.Id, a.Name, a.AccountNumberMasked ?? ""));
            // When editing, this picks the account stored by LoadForEdit; if none matches,
            // SelectedAccount is null and Validate blocks saving.
            if (Accounts.Count > 0) SelectedAccount = IsEditing ? Accounts.FirstOrDefault(a => a.Id == _editingAccountId) : Accounts[0];

            var categories = await _mediator.Send(new GetAllCategoriesQuery());
            Categories.Add(new CategoryOption(null, "(None)"));
            CategoryItems.Add(new CategoryLookupItemWrapper(null, "(None)", ""));
            foreach (var c in categories.OrderBy(c => c.FullPath))
            {
                Categories.Add(new CategoryOption(c.Id, c.FullPath ?? c.Name));
                CategoryItems.Add(new CategoryLookupItemWrapper(c.Id, c.FullPath ?? c.Name, c.Type ?? ""));
            }
            // Uses a SelectedCategoryId already set by LoadForEdit, otherwise falls back to the
            // "(None)" entry at index 0.
            SelectedCategory = Categories.FirstOrDefault(c => c.Id == SelectedCategoryId) ?? Categories[0];
            if (!IsEditing) SelectedCategoryId = null;
        }
        catch (Exception ex)
        {
            ValidationError = $"Failed to load options: {ex.Message}";
        }
    }

    /// <summary>
    /// Copies a stored schedule into the dialog's properties. Selections that depend on loaded
    /// lists resolve now if the lists are filled, or later in LoadOptionsAsync.
    /// </summary>
    public void LoadForEdit(ScheduledTransactionDto dto)
    {
        _editingId = dto.Id;
        Payee = dto.Payee;
        // The sign becomes the direction flag: -45.00 gives Amount 45.00 with IsOutflow true, and
        // 0 gives IsOutflow false.
        Amount = Math.Abs(dto.Amount);
        IsOutflow = dto.Amount < 0;
        Memo = dto.Memo;
        IsBusiness = dto.IsBusiness;

        // Must come before Interval: choosing BiWeekly sets Interval to 2, and the next line
        // restores the stored value.
        SelectedFrequency = Frequencies.FirstOrDefault(f => f.Frequency == dto.Frequency) ?? Frequencies[3];
        Interval = dto.Interval;
        StartDate = dto.StartDate.ToDateTime(TimeOnly.MinValue);

        // An end date wins over an occurrence count if the dto carries both.
        if (dto.EndDate.HasValue)
        {
            EndCondition = EndConditionType.OnDate;
            EndDate = dto.EndDate.Value.ToDateTime(TimeOnly.MinValue);
        }
        else if (dto.EndAfterOccurrences.HasValue)
        {
            EndCondition = EndConditionType.AfterOccurrences;
            EndAfterOccurrences = dto.EndAfterOccurrences.Value;
        }
        else
        {
            EndCondition = EndConditionType.Never;
        }

        // -1 in DayOfMonth marks the last day of the month, the same value GetDayOfMonth sends
        // back.
        if (dto.DayOfMonth == -1)
            MonthlyDayType = MonthlyDayType.LastDayOfMonth;
        else if (dto.DayOfWeek.HasValue && dto.WeekOrdinal.HasValue)
        {
            MonthlyDayType = MonthlyDayType.WeekdayOfMonth;
            WeekOrdinal = dto.WeekOrdinal.Value;
            DayOfWeek = dto.DayOfWeek.Value;
        }
        else if (dto.DayOfMonth.HasValue)
        {
            MonthlyDayType = MonthlyDayType.DayOfMonth;
            DayOfMonth = dto.DayOfMonth.Value;
        }

        // Copied again outside the monthly branches so weekly schedules also get their weekday.
        if (dto.DayOfWeek.HasValue)
            DayOfWeek = dto.DayOfWeek.Value;

        AutoPost = dto.AutoPost;
        DaysInAdvance = dto.DaysInAdvance;

        _editingAccountId = dto.AccountId;
        // Null if the accounts have not loaded yet; LoadOptionsAsync then selects the account from
        // _editingAccountId.
        SelectedAccount = Accounts.FirstOrDefault(a => a.Id == dto.AccountId);
        SelectedCategoryId = dto.CategoryId;
        if (dto.CategoryId.HasValue)
            SelectedCategory = Categories.FirstOrDefault(c => c.Id == dto.CategoryId);

        // Title and IsEditing are computed from the plain _editingId field, so their change must
        // be announced by hand.
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(IsEditing));
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        // Validate sets ValidationError itself, so a failed check just stops here.
        if (!Validate()) return;

        IsSaving = true;
        ClearError();

        try
        {
            // Amount 45 with IsOutflow true gives -45; Abs keeps the sign tied to IsOutflow alone.
            var signedAmount = IsOutflow ? -Math.Abs(Amount) : Math.Abs(Amount);

            if (IsEditing)
            {
                // The update request carries no account and no start date; only the create request
                // sends them.
                var request = new UpdateScheduledTransactionRequest
                {
                    Id = _editingId!.Value,
                    Payee = Payee,
                    Amount = signedAmount,
                    CategoryId = SelectedCategoryId,
                    Memo = Memo,
                    IsBusiness = IsBusiness,
                    Frequency = SelectedFrequency!.Frequency,
                    Interval = Interval,
                    EndDate = EndCondition == EndConditionType.OnDate && EndDate.HasValue
                        ? DateOnly.FromDateTime(EndDate.Value)
                        : null,
                    EndAfterOccurrences = EndCondition == EndConditionType.AfterOccurrences ? EndAfterOccurrences : null,
                    DayOfMonth = GetDayOfMonth(),
                    DayOfWeek = GetDayOfWeek(),
                    WeekOrdinal = GetWeekOrdinal(),
                    AutoPost = AutoPost,
                    DaysInAdvance = DaysInAdvance
                };

                await _mediator.Send(new UpdateScheduledTransactionCommand(request));
            }
            else
            {
                var request = new CreateScheduledTransactionRequest
                {
                    AccountId = SelectedAccount!.Id,
                    Payee = Payee,
                    Amount = signedAmount,
                    CategoryId = SelectedCategoryId,
                    Memo = Memo,
                    IsBusiness = IsBusiness,
                    Frequency = SelectedFrequency!.Frequency,
                    Interval = Interval,
                    StartDate = DateOnly.FromDateTime(StartDate!.Value),
                    EndDate = EndCondition == EndConditionType.OnDate && EndDate.HasValue
                        ? DateOnly.FromDateTime(EndDate.Value)
                        : null,
                    EndAfterOccurrences = EndCondition == EndConditionType.AfterOccurrences ? EndAfterOccurrences : null,
                    DayOfMonth = GetDayOfMonth(),
                    DayOfWeek = GetDayOfWeek(),
                    WeekOrdinal = GetWeekOrdinal(),
                    AutoPost = AutoPost,
                    DaysInAdvance = DaysInAdvance
                };

                await _mediator.Send(new CreateScheduledTransactionCommand(request));
            }

            // Runs only if the command did not throw; any exception is shown through SetError
            // instead.
            OnSaved?.Invoke();
        }
        catch (Exception ex)
        {
            SetError($"Failed to save schedule: {ex.Message}");
        }
        finally
        {
            // Cleared in finally so the saving flag resets on success and failure alike.
            IsSaving = false;
        }
    }

    /// <summary>
    /// Returns null unless the frequency is Monthly or Quarterly. A fixed day 15 is sent as 15,
    /// last day as -1, and weekday-of-month as null.
    /// </summary>
    private int? GetDayOfMonth()
    {
        if (!ShowMonthlyOptions) return null;
        return MonthlyDayType switch
        {
            MonthlyDayType.DayOfMonth => DayOfMonth,
            MonthlyDayType.LastDayOfMonth => -1,
            _ => null
        };
    }

    /// <summary>
    /// Weekly and BiWeekly always send the weekday; monthly frequencies send it only in
    /// weekday-of-month mode; Daily and Annually send null.
    /// </summary>
    private DayOfWeek? GetDayOfWeek()
    {
        if (ShowWeeklyOptions) return DayOfWeek;
        if (ShowMonthlyOptions && MonthlyDayType == MonthlyDayType.WeekdayOfMonth) return DayOfWeek;
        return null;
    }

    /// <summary>
    /// May be -1, the "Last" entry of WeekOrdinals.
    /// </summary>
    private int? GetWeekOrdinal()
    {
        if (ShowMonthlyOptions && MonthlyDayType == MonthlyDayType.WeekdayOfMonth)
            return WeekOrdinal;
        return null;
    }

    [RelayCommand]
    private void Cancel()
    {
        OnCancelled?.Invoke();
    }

    /// <summary>
    /// Checks run in order and stop at the first failure, so only one message shows at a time. The
    /// account check also applies when editing, even though the update request sends no account.
    /// </summary>
    private bool Validate()
    {
        if (SelectedAccount == null)
        {
            ValidationError = "Please select an account.";
            return false;
        }
        if (string.IsNullOrWhiteSpace(Payee))
        {
            ValidationError = "Please enter a payee name.";
            return false;
        }
        if (Amount <= 0)
        {
            ValidationError = "Please enter a valid amount.";
            return false;
        }
        if (SelectedFrequency == null)
        {
            ValidationError = "Please select a frequency.";
            return false;
        }
        if (EndCondition == EndConditionType.OnDate && !EndDate.HasValue)
        {
            ValidationError = "Please select an end date.";
            return false;
        }
        if (EndCondition == EndConditionType.AfterOccurrences && EndAfterOccurrences <= 0)
        {
            ValidationError = "Please enter a valid number of occurrences.";
            return false;
        }

        // Clears any earlier message, including a load failure, once all checks pass.
        ValidationError = null;
        return true;
    }
}

/// <summary>
/// Picks how monthly and quarterly schedules fix their day; GetDayOfMonth, GetDayOfWeek and
/// GetWeekOrdinal turn it into request fields.
/// </summary>
public enum MonthlyDayType
{
    DayOfMonth,
    /// <summary>
    /// Sent as DayOfMonth -1, and read back from -1 by LoadForEdit.
    /// </summary>
    LastDayOfMonth,
    /// <summary>
    /// Sent as a WeekOrdinal and DayOfWeek pair with a null DayOfMonth.
    /// </summary>
    WeekdayOfMonth
}
