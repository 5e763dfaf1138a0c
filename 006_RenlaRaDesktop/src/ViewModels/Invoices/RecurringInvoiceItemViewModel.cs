/*
 * Wraps one recurring invoice list entry for data binding. The DTO constructor copies every field
 * into an observable property, and read-only display properties (formatted amounts and dates,
 * initials, due-date text, action flags) are computed from those fields. Partial change hooks
 * raise PropertyChanged for each computed property whose source field changed, so bound views
 * refresh without the owner doing it. Every user action is a relay command that only passes this
 * item to a callback property. The owning list must assign those callbacks; a command whose
 * callback is unassigned does nothing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.RecurringInvoices.DTOs;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Scheduling;

namespace RenlaRa.Desktop.ViewModels.Invoices;

/// <summary>
/// ViewModel for a recurring invoice item in lists.
/// </summary>
public partial class RecurringInvoiceItemViewModel : ViewModelBase
{
    [ObservableProperty]
    private Guid _id;

    [ObservableProperty]
    private Guid _customerId;

    [ObservableProperty]
    private string _customerName = string.Empty;

    [ObservableProperty]
    private string _name = string.Empty;

    [ObservableProperty]
    private ScheduleFrequency _frequency;

    [ObservableProperty]
    private string _frequencyDisplayName = string.Empty;

    [ObservableProperty]
    private RecurringInvoiceStatus _status;

    [ObservableProperty]
    private string _statusDisplayName = string.Empty;

    [ObservableProperty]
    private string _statusColor = string.Empty;

    [ObservableProperty]
    private DateOnly _nextGenerationDate;

    [ObservableProperty]
    private int _daysUntilNextGeneration;

    [ObservableProperty]
    private decimal _total;

    [ObservableProperty]
    private bool _autoSend;

    [ObservableProperty]
    private int _generatedCount;

    [ObservableProperty]
    private bool _isActive;

    [ObservableProperty]
    private bool _isPaused;

    [ObservableProperty]
    private bool _hasEnded;

    [ObservableProperty]
    private DateTime? _pausedDate;

    [ObservableProperty]
    private DateTime _modifiedAt;

    [ObservableProperty]
    private bool _isSelected;

    /// <summary>
    /// The "C" format uses the current culture; under en-US, 1234.5 becomes "$1,234.50".
    /// </summary>
    public string FormattedTotal => Total.ToString("C");
    /// <summary>
    /// The format gives the abbreviated month name, a two-digit day and a four-digit year, with the
    /// month name taken from the current culture.
    /// </summary>
    public string FormattedNextDate => NextGenerationDate.ToString("MMM dd, yyyy");
    /// <summary>
    /// This is empty while PausedDate is null, so "Paused since " can end with nothing after it.
    /// </summary>
    public string FormattedPausedDate => PausedDate?.ToString("MMM dd, yyyy") ?? string.Empty;
    public string CustomerInitials
    {
        get
        {
            // A null, empty or whitespace-only name shows "?" instead of initials.
            if (string.IsNullOrWhiteSpace(CustomerName)) return "?";
            var parts = CustomerName.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // With two or more words, the first letters of the first two words are used, so "north
            // river supply" gives "NR".
            if (parts.Length >= 2)
                return $"{parts[0][0]}{parts[1][0]}".ToUpper();
            // A single word gives its first two characters ("widgets" gives "WI"), and a
            // one-character name is only upper-cased.
            return CustomerName.Length >= 2 ? CustomerName[..2].ToUpper() : CustomerName.ToUpper();
        }
    }
    public string NextGenerationText
    {
        get
        {
            // The checks run in priority order: ended wins over paused, and paused wins over the
            // day count.
            if (HasEnded) return "Completed";
            if (IsPaused) return "Paused since " + FormattedPausedDate;
            // A negative day count means overdue: -1 gives "1 day overdue" and -3 gives "3 days
            // overdue".
            if (DaysUntilNextGeneration < 0)
                return $"{Math.Abs(DaysUntilNextGeneration)} day{(Math.Abs(DaysUntilNextGeneration) == 1 ? "" : "s")} overdue";
            if (DaysUntilNextGeneration == 0) return "Due today";
            if (DaysUntilNextGeneration == 1) return "Tomorrow";
            // This is reached only for counts of 2 or more, so 5 gives "In 5 days".
            return $"In {DaysUntilNextGeneration} days";
        }
    }
    public string GenerationModeText => AutoSend ? "Auto-send" : "Creates draft";
    /// <summary>
    /// Only 1 uses the singular, so 0 gives "0 invoices generated".
    /// </summary>
    public string GeneratedCountText => GeneratedCount == 1 ? "1 invoice generated" : $"{GeneratedCount} invoices generated";

    // Action flags
    public bool CanPause => IsActive;
    public bool CanResume => IsPaused;
    public bool CanEdit => !HasEnded;
    /// <summary>
    /// These flags come from the separate IsActive, IsPaused and HasEnded booleans, not from
    /// Status. An item with neither IsActive nor IsPaused set cannot be cancelled.
    /// </summary>
    public bool CanCancel => IsActive || IsPaused;

    // Actions
    public Action<RecurringInvoiceItemViewModel>? OnSelected { get; set; }
    /// <summary>
    /// Each callback receives the item itself, so one handler on the list can serve every row.
    /// </summary>
    public Action<RecurringInvoiceItemViewModel>? OnEditRequested { get; set; }
    public Action<RecurringInvoiceItemViewModel>? OnDeleteRequested { get; set; }
    public Action<RecurringInvoiceItemViewModel>? OnViewGeneratedRequested { get; set; }
    public Action<RecurringInvoiceItemViewModel>? OnPauseRequested { get; set; }
    public Action<RecurringInvoiceItemViewModel>? OnResumeRequested { get; set; }
    public Action<RecurringInvoiceItemViewModel>? OnCancelRequested { get; set; }
    public Action<RecurringInvoiceItemViewModel>? OnSkipRequested { get; set; }

    /// <summary>
    /// All properties keep their defaults here: empty strings, zero numbers and a null PausedDate.
    /// With no flags set, NextGenerationText therefore reads "Due today".
    /// </summary>
    public RecurringInvoiceItemViewModel()
    {
    }

    /// <summary>
    /// The assignments go through the generated setters, so the change hooks below also fire during
    /// construction whenever a value differs from its default.
    /// </summary>
    public RecurringInvoiceItemViewModel(RecurringInvoiceListItemDto dto)
    {
        Id = dto.Id;
        CustomerId = dto.CustomerId;
        CustomerName = dto.CustomerName;
        Name = dto.Name;
        Frequency = dto.Frequency;
        FrequencyDisplayName = dto.FrequencyDisplayName;
        Status = dto.Status;
        StatusDisplayName = dto.StatusDisplayName;
        StatusColor = dto.StatusColor;
        NextGenerationDate = dto.NextGenerationDate;
        DaysUntilNextGeneration = dto.DaysUntilNextGeneration;
        Total = dto.Total;
        AutoSend = dto.AutoSend;
        GeneratedCount = dto.GeneratedCount;
        IsActive = dto.IsActive;
        IsPaused = dto.IsPaused;
        HasEnded = dto.HasEnded;
        PausedDate = dto.PausedDate;
        ModifiedAt = dto.ModifiedAt;
    }

    /// <summary>
    /// Each [RelayCommand] method becomes a generated command property, such as SelectCommand.
    /// These commands have no CanExecute, so views must use the Can flags to decide which actions
    /// to offer.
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
    private void ViewGenerated()
    {
        OnViewGeneratedRequested?.Invoke(this);
    }

    [RelayCommand]
    private void Pause()
    {
        OnPauseRequested?.Invoke(this);
    }

    [RelayCommand]
    private void Resume()
    {
        OnResumeRequested?.Invoke(this);
    }

    [RelayCommand]
    private void Cancel()
    {
        OnCancelRequested?.Invoke(this);
    }

    [RelayCommand]
    private void Skip()
    {
        OnSkipRequested?.Invoke(this);
    }

    /// <summary>
    /// The generated setters call these hooks after the field is updated, so the computed getters
    /// read the new value.
    /// </summary>
    partial void OnCustomerNameChanged(string value)
    {
        OnPropertyChanged(nameof(CustomerInitials));
    }

    partial void OnNextGenerationDateChanged(DateOnly value)
    {
        OnPropertyChanged(nameof(FormattedNextDate));
    }

    partial void OnDaysUntilNextGenerationChanged(int value)
    {
        OnPropertyChanged(nameof(NextGenerationText));
    }

    partial void OnTotalChanged(decimal value)
    {
        OnPropertyChanged(nameof(FormattedTotal));
    }

    partial void OnAutoSendChanged(bool value)
    {
        OnPropertyChanged(nameof(GenerationModeText));
    }

    partial void OnGeneratedCountChanged(int value)
    {
        OnPropertyChanged(nameof(GeneratedCountText));
    }

    /// <summary>
    /// A change to IsActive also refreshes NextGenerationText, along with the pause and cancel
    /// flags.
    /// </summary>
    partial void OnIsActiveChanged(bool value)
    {
        OnPropertyChanged(nameof(CanPause));
        OnPropertyChanged(nameof(CanCancel));
        OnPropertyChanged(nameof(NextGenerationText));
    }

    partial void OnIsPausedChanged(bool value)
    {
        OnPropertyChanged(nameof(CanResume));
        OnPropertyChanged(nameof(CanCancel));
        OnPropertyChanged(nameof(NextGenerationText));
    }

    partial void OnHasEndedChanged(bool value)
    {
        OnPropertyChanged(nameof(CanEdit));
        OnPropertyChanged(nameof(CanCancel));
        OnPropertyChanged(nameof(NextGenerationText));
    }

    /// <summary>
    /// PausedDate feeds both the formatted date and the "Paused since" text, so both are refreshed.
    /// </summary>
    partial void OnPausedDateChanged(DateTime? value)
    {
        OnPropertyChanged(nameof(FormattedPausedDate));
        OnPropertyChanged(nameof(NextGenerationText));
    }
}
