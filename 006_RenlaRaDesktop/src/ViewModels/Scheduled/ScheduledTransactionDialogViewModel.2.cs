/*
 * Holds the bindable state for a dialog that creates or edits a scheduled transaction. Three small
 * option classes pair display labels with values for the account, frequency and weekday lists. The
 * view model groups observable properties by section: account and payee, amount and direction,
 * category, memo, auto-posting, and frequency details. The Show* visibility flags and Title have
 * private setters, so only this class changes them.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Desktop.Controls;
using RenlaRa.Domain.Accounting;
using RenlaRa.Domain.Scheduling;

namespace RenlaRa.Desktop.ViewModels.Scheduled;

/// <summary>
/// Immutable; Display is set once in the constructor and is the only data an option carries.
/// </summary>
public class AccountOption
{
    public string Display { get; }

    public AccountOption(string display)
    {
        Display = display;
    }
}

/// <summary>
/// Pairs a list label with the ScheduleFrequency value it selects.
/// </summary>
public class FrequencyOption
{
    public string Name { get; set; } = string.Empty;

    public ScheduleFrequency Frequency { get; set; }
}

/// <summary>
/// Pairs a System.DayOfWeek value with its label for the weekly picker.
/// </summary>
public class DayOfWeekOption
{
    public DayOfWeek Value { get; set; }

    public string Name { get; set; } = string.Empty;
}

public partial class ScheduledTransactionDialogViewModel : ObservableObject
{
    [ObservableProperty]
    public partial string Title { get; private set; } = "New Scheduled Transaction";

    [ObservableProperty]
    public partial IRelayCommand? CancelCommand { get; private set; }

    // ── EDIT MODE ──────────────────────────────────────────────────────────
    [ObservableProperty]
    public partial bool IsEditing { get; private set; }  // false = New, true = Edit
    /// <summary>
    /// Computed on each read; IsEditing has no attribute that raises a change notification for this
    /// property.
    /// </summary>
    public bool IsNewTransaction => !IsEditing;

    // ── ACCOUNT & PAYEE ────────────────────────────────────────────────────
    [ObservableProperty]
    public partial ObservableCollection<AccountOption> Accounts { get; private set; } = [];

    [ObservableProperty]
    public partial AccountOption? SelectedAccount { get; set; }

    [ObservableProperty]
    public partial string? Payee { get; set; }

    // ── AMOUNT & DIRECTION ─────────────────────────────────────────────────
    [ObservableProperty]
    public partial decimal Amount { get; set; }

    /// <summary>
    /// Starts as true, so a new entry begins as an expense.
    /// </summary>
    [ObservableProperty]
    public partial bool IsOutflow { get; set; } = true;  // Expense default

    // ── CATEGORY ───────────────────────────────────────────────────────────
    [ObservableProperty]
    public partial ObservableCollection<CategoryLookupItemWrapper> CategoryItems { get; private set; } = [];

    /// <summary>
    /// Null means no category is chosen.
    /// </summary>
    [ObservableProperty]
    public partial Guid? SelectedCategoryId { get; set; }

    // ── MEMO ───────────────────────────────────────────────────────────────
    [ObservableProperty]
    public partial string? Memo { get; set; }

    [ObservableProperty]
    public partial bool IsBusiness { get; set; }

    // ── SCHEDULING ─────────────────────────────────────────────────────────
    [ObservableProperty]
    public partial bool AutoPost { get; set; }

    /// <summary>
    /// Starts at 0 until set.
    /// </summary>
    [ObservableProperty]
    public partial int DaysInAdvance { get; set; }

    // ── FREQUENCY ──────────────────────────────────────────────────────────
    [ObservableProperty]
    public partial ObservableCollection<FrequencyOption> Frequencies { get; private set; } = [];

    [ObservableProperty]
    public partial FrequencyOption? SelectedFrequency { get; set; }

    [ObservableProperty]
    public partial bool ShowIntervalOption { get; private set; }

    /// <summary>
    /// Starts at 1 rather than the int default of 0.
    /// </summary>
    [ObservableProperty]
    public partial int Interval { get; set; } = 1;

    [ObservableProperty]
    public partial bool ShowWeeklyOptions { get; private set; }

    [ObservableProperty]
    public partial ObservableCollection<DayOfWeekOption> DaysOfWeek { get; private set; } = [];

    /// <summary>
    /// Until set, this holds default(DayOfWeek), which is Sunday.
    /// </summary>
    [ObservableProperty]
    public partial DayOfWeek DayOfWeek { get; set; }

    [ObservableProperty]
    public partial bool ShowMonthlyOptions { get; private set; }

    [ObservableProperty]
    public partial MonthlyDayType MonthlyDayType { get; set; }

    /// <summary>
    /// Starts at 0 until set.
    /// </summary>
    [ObservableProperty]
    public partial int DayOfMonth { get; set; }

    [ObservableProperty]
    public partial ObservableCollection<WeekOrdinalOption> WeekOrdinals { get; private set; } = [];
}
