/*
 * Backs a dialog that creates a new bill reminder or edits an existing one. Its properties are
 * bound to the form, and Payee, EstimatedAmount, NextDueDate and IsSaving together decide CanSave,
 * which enables or disables the save command. Calling LoadForEdit first stores the reminder's id
 * and copies in its values, which makes SaveAsync send an update command through the mediator
 * instead of a create command. On success the host's OnSaved callback runs; on failure the message
 * goes to SetError and OnSaved is not invoked.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using System.Collections.ObjectModel;
using RenlaRa.Application.Billing.Commands.CreateBillReminder;
using RenlaRa.Application.Billing.Commands.UpdateBillReminder;
using RenlaRa.Application.Billing.DTOs;
using RenlaRa.Domain.Scheduling;

namespace RenlaRa.Desktop.ViewModels.Bills;

public partial class BillReminderDialogViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    /// <summary>
    /// Null until LoadForEdit sets it, and its presence alone decides IsEditing, Title and which
    /// command SaveAsync sends.
    /// </summary>
    private Guid? _editingId;

    public BillReminderDialogViewModel(IMediator mediator)
    {
        _mediator = mediator;
    }

    public bool IsEditing => _editingId.HasValue;
    public string Title => IsEditing ? "Edit Bill Reminder" : "New Bill Reminder";

    /// <summary>
    /// CanSave is computed and raises no change of its own, so each input it reads must re-raise it
    /// and refresh SaveCommand's CanExecute.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    [NotifyPropertyChangedFor(nameof(CanSave))]
    private string _payee = string.Empty;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    [NotifyPropertyChangedFor(nameof(CanSave))]
    private decimal _estimatedAmount;

    [ObservableProperty]
    private bool _amountVaries;

    public ObservableCollection<FrequencyOption> FrequencyOptions { get; } =
    [
        new FrequencyOption(ScheduleFrequency.OneTime, "One Time"),
        new FrequencyOption(ScheduleFrequency.Weekly, "Weekly"),
        new FrequencyOption(ScheduleFrequency.BiWeekly, "Every 2 Weeks"),
        new FrequencyOption(ScheduleFrequency.Monthly, "Monthly"),
        new FrequencyOption(ScheduleFrequency.Quarterly, "Quarterly"),
        new FrequencyOption(ScheduleFrequency.Annually, "Annually")
    ];

    /// <summary>
    /// Changing this also runs OnFrequencyChanged, which may reset Interval and DayOfMonth.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsOneTime))]
    [NotifyPropertyChangedFor(nameof(IsRecurring))]
    private ScheduleFrequency _frequency = ScheduleFrequency.Monthly;

    public bool IsOneTime => Frequency == ScheduleFrequency.OneTime;
    public bool IsRecurring => !IsOneTime;

    [ObservableProperty]
    private int _interval = 1;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    [NotifyPropertyChangedFor(nameof(CanSave))]
    private DateTime? _nextDueDate = DateTime.Today;

    [ObservableProperty]
    private int? _dayOfMonth;

    [ObservableProperty]
    private int _reminderDaysBefore = 5;

    [ObservableProperty]
    private bool _isAutoPay;

    [ObservableProperty]
    private string? _paymentUrl;

    [ObservableProperty]
    private string? _notes;

    [ObservableProperty]
    private bool _isBusiness;

    /// <summary>
    /// Including this flag in CanSave disables Save while a request is in flight, so a second click
    /// cannot send a duplicate command.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    [NotifyPropertyChangedFor(nameof(CanSave))]
    private bool _isSaving;

    /// <summary>
    /// For example, payee "Rent", amount 1200 and a due date give true, while payee "   " or amount
    /// 0 give false; a zero estimate is rejected even when AmountVaries is set.
    /// </summary>
    public bool CanSave =>
        !IsSaving &&
        !string.IsNullOrWhiteSpace(Payee) &&
        NextDueDate.HasValue &&
        EstimatedAmount > 0;

    public Action? OnSaved { get; set; }
    public Action? OnCancelled { get; set; }

    public void LoadForEdit(BillReminderDto dto)
    {
        _editingId = dto.Id;
        Payee = dto.Payee;
        EstimatedAmount = dto.EstimatedAmount;
        AmountVaries = dto.AmountVaries;
        Frequency = dto.Frequency;
        Interval = dto.Interval;
        // The DTO holds a DateOnly, and this gives the picker a midnight DateTime; SaveAsync turns
        // it back into a DateOnly.
        NextDueDate = dto.NextDueDate.ToDateTime(TimeOnly.MinValue);
        DayOfMonth = dto.DayOfMonth;
        ReminderDaysBefore = dto.ReminderDaysBefore;
        IsAutoPay = dto.IsAutoPay;
        PaymentUrl = dto.PaymentUrl;
        Notes = dto.Notes;
        IsBusiness = dto.IsBusiness;

        // IsEditing and Title derive from a plain field that raises nothing, so their changes must
        // be announced by hand.
        OnPropertyChanged(nameof(IsEditing));
        OnPropertyChanged(nameof(Title));
    }

    [RelayCommand(CanExecute = nameof(CanSave))]
    private async Task SaveAsync()
    {
        // Repeats the CanExecute condition in case the command is executed without checking it
        // first.
        if (!CanSave) return;

        IsSaving = true;
        ClearError();

        try
        {
            // CanSave, checked just above, guarantees NextDueDate has a value here.
            var nextDue = DateOnly.FromDateTime(NextDueDate!.Value);

            if (IsEditing)
            {
                await _mediator.Send(new UpdateBillReminderCommand(
                    _editingId!.Value,
                    new UpdateBillReminderRequest
                    {
                        Payee = Payee,
                        EstimatedAmount = EstimatedAmount,
                        AmountVaries = AmountVaries,
                        Frequency = Frequency,
                        Interval = Interval,
                        NextDueDate = nextDue,
                        DayOfMonth = DayOfMonth,
                        ReminderDaysBefore = ReminderDaysBefore,
                        IsAutoPay = IsAutoPay,
                        PaymentUrl = PaymentUrl,
                        Notes = Notes,
                        IsBusiness = IsBusiness
                    }));
            }
            else
            {
                await _mediator.Send(new CreateBillReminderCommand(new CreateBillReminderRequest
                {
                    Payee = Payee,
                    EstimatedAmount = EstimatedAmount,
                    AmountVaries = AmountVaries,
                    Frequency = Frequency,
                    Interval = Interval,
                    NextDueDate = nextDue,
                    DayOfMonth = DayOfMonth,
                    ReminderDaysBefore = ReminderDaysBefore,
                    IsAutoPay = IsAutoPay,
                    PaymentUrl = PaymentUrl,
                    Notes = Notes,
                    IsBusiness = IsBusiness
                }));
            }

            // Reached only when the mediator call completes without throwing.
            OnSaved?.Invoke();
        }
        catch (Exception ex)
        {
            // Any exception from the handlers becomes a user-visible message instead of escaping
            // the command.
            SetError($"Failed to save bill: {ex.Message}");
        }
        finally
        {
            // Runs after success and after failure alike, so Save becomes available again either
            // way.
            IsSaving = false;
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        OnCancelled?.Invoke();
    }

    partial void OnFrequencyChanged(ScheduleFrequency value)
    {
        // Stops a switch to one-time from leaving recurrence values behind. LoadForEdit assigns
        // Frequency before Interval and DayOfMonth, so the loaded values overwrite these resets.
        if (value == ScheduleFrequency.OneTime)
        {
            Interval = 1;
            DayOfMonth = null;
        }
    }
}

/// <summary>
/// Pairs a frequency value with the label shown for it in FrequencyOptions.
/// </summary>
public record FrequencyOption(ScheduleFrequency Value, string DisplayName);
