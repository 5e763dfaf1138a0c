/*
 * Drives the page that creates or edits a recurring invoice schedule. It fills its fields from one
 * of three sources: a stored schedule, an existing invoice, or blank defaults, fetched through
 * MediatR queries, and it sends create or update commands on save. Property change hooks keep
 * dependent state in step: they mark unsaved changes, re-raise computed totals and rebuild a date
 * preview from a throwaway domain schedule. Line items are edited through dialog view models. Once
 * the schedule is saved, each line add, edit, removal or installment action goes to the server at
 * once, and the rows are then re-read. After a save, a schedule whose first date has already
 * passed opens a catch-up prompt before the page returns to the list.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Desktop.Services;
using RenlaRa.Application.Customers.DTOs;
using RenlaRa.Application.Customers.Queries.GetCustomers;
using RenlaRa.Application.RecurringInvoices.DTOs;
using RenlaRa.Application.RecurringInvoices.Commands.CreateRecurringInvoice;
using RenlaRa.Application.RecurringInvoices.Commands.UpdateRecurringInvoice;
using RenlaRa.Application.RecurringInvoices.Commands.DeleteRecurringInvoice;
using RenlaRa.Application.RecurringInvoices.Commands.GenerateRecurringInvoices;
using RenlaRa.Application.RecurringInvoices.Queries.GetRecurringInvoiceById;
using MediatR;
using RenlaRa.Domain.Scheduling;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Desktop.ViewModels.Invoices;

/// <summary>
/// ViewModel for the recurring invoice (schedule) editor page.
/// </summary>
public partial class RecurringInvoiceEditorViewModel : ViewModelBase, INavigationAware
{
    /// <summary>
    /// The mediator carries every query and command, the navigation service returns to the list
    /// page, and the installment actions run per-line billing operations against a saved schedule.
    /// </summary>
    private readonly IMediator _mediator;
    private readonly INavigationService _navigationService;
    private readonly RecurringInvoiceInstallmentActions _installmentActions;

    /// <summary>
    /// Dependencies come from the caller; the email settings used by the delivery dialog and the
    /// catch-up wording are instead fetched from App.GetService when needed.
    /// </summary>
    public RecurringInvoiceEditorViewModel(
        IMediator mediator,
        INavigationService navigationService,
        RecurringInvoiceInstallmentActions installmentActions)
    {
        _mediator = mediator;
        _navigationService = navigationService;
        _installmentActions = installmentActions;
    }

    /// <summary>
    /// Null until the schedule has been created; IsNewSchedule, CanDelete and every server-side
    /// line operation key off whether it has a value.
    /// </summary>
    [ObservableProperty]
    private Guid? _recurringInvoiceId;

    [ObservableProperty]
    private string _name = string.Empty;

    /// <summary>
    /// Kept equal to SelectedCustomer's Id by OnSelectedCustomerChanged; validation and the create
    /// request read this id rather than the customer object.
    /// </summary>
    [ObservableProperty]
    private Guid? _selectedCustomerId;

    [ObservableProperty]
    private CustomerLookupDto? _selectedCustomer;

    [ObservableProperty]
    private string? _notes;

    [ObservableProperty]
    private string? _terms;

    [ObservableProperty]
    private bool _applyTax;

    [ObservableProperty]
    private decimal _taxRate;

    /// <summary>
    /// Stored as a day count; SelectedPaymentTerms is the picker-facing label, and its change hook
    /// writes the matching count back here.
    /// </summary>
    [ObservableProperty]
    private int _paymentTermsDays = 30;

    [ObservableProperty]
    private RecurringInvoiceLineItemViewModel? _selectedLineItem;

    // Schedule settings
    [ObservableProperty]
    private ScheduleFrequency _frequency = ScheduleFrequency.Monthly;

    /// <summary>
    /// Multiplier on the frequency; the preview applies it only when above 1, and
    /// ScheduleDescription shows it only for Daily, Weekly and Monthly.
    /// </summary>
    [ObservableProperty]
    private int _interval = 1;

    [ObservableProperty]
    private DateTime? _startDate;

    /// <summary>
    /// Chooses which of EndDate or EndAfterOccurrences is sent on save; the other one is sent as
    /// null.
    /// </summary>
    [ObservableProperty]
    private RecurringEndType _endType = RecurringEndType.Never;

    [ObservableProperty]
    private DateTime? _endDate;

    [ObservableProperty]
    private int _endAfterOccurrences = 12;

    // Schedule options
    [ObservableProperty]
    private int _dayOfMonth = 1;

    [ObservableProperty]
    private DayOfWeek _dayOfWeek = DayOfWeek.Monday;

    /// <summary>
    /// Mirrors SendMode: OnSendModeChanged sets it true for every mode except Manual, and both
    /// values are sent on save.
    /// </summary>
    [ObservableProperty]
    private bool _autoSend;

    [ObservableProperty]
    private int _daysBeforeDue = 30;

    /// <summary>
    /// Loaded from the schedule; the catch-up check reads the stored status again rather than this
    /// copy, and no request sends it.
    /// </summary>
    [ObservableProperty]
    private RecurringInvoiceStatus _status = RecurringInvoiceStatus.Active;

    /// <summary>
    /// Comes from the loaded schedule; CanDelete also needs an id, so a new schedule can never be
    /// deleted.
    /// </summary>
    [ObservableProperty]
    private bool _canEdit = true;

    [ObservableProperty]
    private bool _isLineItemDialogOpen;

    [ObservableProperty]
    private bool _isCustomerSelectorOpen;

    [ObservableProperty]
    private bool _isDeleteDialogOpen;

    /// <summary>
    /// Refilled by LoadCustomersAsync before any customer is matched by id, so each lookup sees the
    /// current list.
    /// </summary>
    public ObservableCollection<CustomerLookupDto> Customers { get; } = new();

    /// <summary>
    /// Row order is display order; LineNumber is renumbered from 1 after a removal, and appended
    /// rows take Count + 1.
    /// </summary>
    public ObservableCollection<RecurringInvoiceLineItemViewModel> LineItems { get; } = new();

    [ObservableProperty]
    private RecurringLineItemDialogViewModel? _lineItemDialogViewModel;

    /// <summary>
    /// Set by nearly every change hook, so each loader must clear it after filling fields, because
    /// its own assignments trip those hooks.
    /// </summary>
    [ObservableProperty]
    private bool _hasUnsavedChanges;

    [ObservableProperty]
    private string? _customerError;

    /// <summary>
    /// The value must be one of PaymentTermsOptions for the picker to show it; an unknown label
    /// maps to 30 days.
    /// </summary>
    [ObservableProperty]
    private string _selectedPaymentTerms = "Net 30";

    /// <summary>
    /// How the invoices this schedule generates are delivered. Same vocabulary as a single
    /// invoice's delivery mode, so behaviour is read uniformly: Manual generates drafts,
    /// Send after generation generates and queues delivery the same moment.
    /// </summary>
    [ObservableProperty]
    private InvoiceSendMode _sendMode = InvoiceSendMode.Manual;

    /// <summary>Days from generation to delivery, used only when SendMode is Scheduled.</summary>
    [ObservableProperty]
    private int _sendOffsetDays;

    /// <summary>Comma-separated CC addresses applied to each generated invoice's delivery.</summary>
    [ObservableProperty]
    private string? _ccEmail;

    /// <summary>Comma-separated BCC addresses applied to each generated invoice's delivery.</summary>
    [ObservableProperty]
    private string? _bccEmail;

    /// <summary>
    /// Paired with DeliveryDialogViewModel; the dialog's save and cancel callbacks reset both
    /// together.
    /// </summary>
    [ObservableProperty]
    private bool _isDeliveryDialogOpen;

    [ObservableProperty]
    private RecurringInvoiceDeliveryDialogViewModel? _deliveryDialogViewModel;

    /// <summary>
    /// Sentence describing how generated invoices are sent, for the read-only summary row.
    /// </summary>
    public string DeliverySummary
    {
        // Example: DaysAfterGeneration with SendOffsetDays 1 gives the singular "1 day" text, and
        // 5 gives "5 days"; any mode not listed falls back to plain "Manual".
        get
        {
            switch (SendMode)
            {
                case InvoiceSendMode.Manual:
                    return "Manual — created as drafts";
                case InvoiceSendMode.OnGeneration:
                    return "Automatic — sent when created";
                case InvoiceSendMode.DaysAfterGeneration:
                    return SendOffsetDays == 1
                        ? "Automatic — sent 1 day after creation"
                        : $"Automatic — sent {SendOffsetDays} days after creation";
                default:
                    return "Manual";
            }
        }
    }

    /// <summary>True whenever delivery runs the generation automation (Scheduled or Immediate).</summary>
    public bool IsAutoSendConfigured => SendMode != InvoiceSendMode.Manual;

    /// <summary>
    /// Builds a fresh dialog each time, seeded with the current delivery settings and the selected
    /// customer's email and name, which are null when no customer is chosen.
    /// </summary>
    [RelayCommand]
    private void ConfigureDelivery()
    {
        var vm = new RecurringInvoiceDeliveryDialogViewModel(
            App.GetService<RenlaRa.Application.Common.Interfaces.IEmailConfigurationProvider>());

        vm.Initialize(
            SendMode,
            SendOffsetDays,
            SelectedCustomer?.Email,
            SelectedCustomer?.Name,
            CcEmail,
            BccEmail);

        // The third callback argument is ignored; only mode, offset and the CC and BCC lists are
        // copied back, and each of those setters runs its own change hook.
        vm.OnSaved = (mode, offset, _, cc, bcc) =>
        {
            SendMode = mode;
            SendOffsetDays = offset;
            CcEmail = cc;
            BccEmail = bcc;
            IsDeliveryDialogOpen = false;
            DeliveryDialogViewModel = null;
        };

        // Cancel discards the dialog without touching any delivery field.
        vm.OnCancelled = () =>
        {
            IsDeliveryDialogOpen = false;
            DeliveryDialogViewModel = null;
        };

        DeliveryDialogViewModel = vm;
        IsDeliveryDialogOpen = true;
    }

    // Computed properties
    public bool IsNewSchedule => !RecurringInvoiceId.HasValue;
    /// <summary>
    /// Needs both edit permission and a stored id, since a new schedule has nothing on the server
    /// to delete.
    /// </summary>
    public bool CanDelete => CanEdit && RecurringInvoiceId.HasValue;
    public bool HasLineItems => LineItems.Count > 0;
    public string PageTitle => IsNewSchedule ? "Create Recurring Invoice" : "Edit Recurring Invoice";

    /// <summary>
    /// Raised by hand from OnSelectedCustomerChanged, since a computed property has no change event
    /// of its own.
    /// </summary>
    public bool HasSelectedCustomer => SelectedCustomer != null;

    #region Lookup Collections

    /// <summary>
    /// These labels must match the strings in both payment-terms switch expressions, or they fall
    /// through to 30 days.
    /// </summary>
    public IReadOnlyList<string> PaymentTermsOptions { get; } = new[]
    {
        "Due on Receipt", "Net 10", "Net 15", "Net 30", "Net 45", "Net 60", "Net 90"
    };

    /// <summary>
    /// Only Monthly, Quarterly and Annually are in the UI. The finer-grained values
    /// (Daily, Weekly, Bi-Weekly) remain in the domain, so schedules already on file still load.
    /// </summary>
    public IReadOnlyList<ScheduleFrequency> FrequencyOptions { get; } = new[]
    {
        ScheduleFrequency.Monthly,
        ScheduleFrequency.Quarterly,
        ScheduleFrequency.Annually
    };

    /// <summary>
    /// Offers 1 to 31 whatever the month length; how a short month treats day 31 is left to the
    /// domain schedule.
    /// </summary>
    public IReadOnlyList<int> DaysOfMonth { get; } = Enumerable.Range(1, 31).ToList();
    /// <summary>
    /// Casts 0 to 6 onto DayOfWeek, giving Sunday through Saturday.
    /// </summary>
    public IReadOnlyList<DayOfWeek> DaysOfWeek { get; } = Enumerable.Range(0, 7).Select(i => (DayOfWeek)i).ToList();

    /// <summary>
    /// Covers every frequency in FrequencyOptions, so the day-of-month picker shows for every
    /// choice the UI offers.
    /// </summary>
    public bool ShowDayOfMonth => Frequency == ScheduleFrequency.Monthly || Frequency == ScheduleFrequency.Quarterly || Frequency == ScheduleFrequency.Annually;
    /// <summary>
    /// True only for the weekly frequencies, which can still arrive from a loaded schedule.
    /// </summary>
    public bool ShowDayOfWeek => Frequency == ScheduleFrequency.Weekly || Frequency == ScheduleFrequency.BiWeekly;
    public bool ShowInterval => Frequency == ScheduleFrequency.Daily || Frequency == ScheduleFrequency.Weekly || Frequency == ScheduleFrequency.Monthly;
    /// <summary>
    /// These two flags are raised from OnEndTypeChanged to swap the end-date and occurrence-count
    /// inputs.
    /// </summary>
    public bool ShowEndDate => EndType == RecurringEndType.OnDate;
    public bool ShowEndAfterOccurrences => EndType == RecurringEndType.AfterOccurrences;

    #endregion

    #region Calculated Properties

    /// <summary>
    /// Sums every row, taxable or not; tax is figured from TaxableSubtotal alone.
    /// </summary>
    public decimal Subtotal => LineItems.Sum(li => li.Amount);
    public decimal TaxableSubtotal => LineItems.Where(li => li.IsTaxable).Sum(li => li.Amount);
    /// <summary>
    /// Rounds to cents with Math.Round's default to-even rule. Example: a taxable 150.00 at 8.25%
    /// gives 12.375, which rounds to 12.38, and that is added to the full Subtotal for Total.
    /// </summary>
    public decimal TaxAmount => ApplyTax && TaxRate > 0 ? Math.Round(TaxableSubtotal * TaxRate / 100m, 2) : 0;
    public decimal Total => Subtotal + TaxAmount;
    /// <summary>
    /// The "C" format uses the current culture's currency.
    /// </summary>
    public string FormattedSubtotal => Subtotal.ToString("C");
    public string FormattedTaxableSubtotal => TaxableSubtotal.ToString("C");
    public string FormattedTaxAmount => TaxAmount.ToString("C");
    public string FormattedTotal => Total.ToString("C");
    public string TaxRateDisplay => $"{TaxRate:F2}%";
    public string ScheduleDescription
    {
        get
        {
            // Example: Monthly, Interval 2, DayOfMonth 15 reads "Every 2 months on the 15th", and
            // Weekly, Interval 1, Friday reads "Weekly on Friday"; Quarterly and Annually ignore
            // Interval.
            var time = Frequency switch
            {
                ScheduleFrequency.Daily => Interval > 1 ? $"Every {Interval} days" : "Daily",
                ScheduleFrequency.Weekly => Interval > 1 ? $"Every {Interval} weeks" : "Weekly",
                ScheduleFrequency.BiWeekly => "Every 2 weeks",
                ScheduleFrequency.Monthly => Interval > 1 ? $"Every {Interval} months" : "Monthly",
                ScheduleFrequency.Quarterly => "Quarterly",
                ScheduleFrequency.Annually => "Annually",
                _ => Frequency.ToString()
            };
            // Day of month is checked first; for any one frequency, ShowDayOfMonth and
            // ShowDayOfWeek are never both true.
            var occurrence = ShowDayOfMonth ? " on the " + GetOrdinal(DayOfMonth) 
                : ShowDayOfWeek ? $" on {DayOfWeek}" : "";
            return time + occurrence;
        }
    }

    #endregion

    /// <summary>
    /// Host callbacks, run just before the page navigates back to the list.
    /// </summary>
    public System.Action? OnSaved { get; set; }
    public System.Action? OnCancelled { get; set; }

    /// <summary>
    /// Picks the load path by parameter type: a Guid edits a stored schedule, an invoice DTO seeds
    /// a new schedule from that invoice, and anything else starts blank. Each task is started
    /// without awaiting; each catches its own errors and reports them through SetError.
    /// </summary>
    public void OnNavigatedTo(object? parameter)
    {
        if (parameter is Guid recurringInvoiceId)
        {
            _ = LoadScheduleAsync(recurringInvoiceId);
        }
        else if (parameter is RenlaRa.Application.Invoices.DTOs.InvoiceDto sourceInvoice)
        {
            _ = PopulateFromInvoiceAsync(sourceInvoice);
        }
        else
        {
            _ = InitializeNewScheduleAsync();
        }
    }

    public void OnNavigatedFrom() { }

    #region Command Implementations

    /// <summary>
    /// Runs the schedule query first, so a missing schedule stops before the customer list loads.
    /// </summary>
    [RelayCommand]
    private async Task LoadScheduleAsync(Guid recurringInvoiceId)
    {
        IsLoading = true;
        ClearError();

        try
        {
            var schedule = await _mediator.Send(new GetRecurringInvoiceByIdQuery(recurringInvoiceId));
            // A null result ends the load with an error and leaves every field as it was.
            if (schedule == null)
            {
                SetError("Recurring invoice not found.");
                return;
            }

            // Customers must be loaded before the match below, or SelectedCustomer could never be
            // found.
            await LoadCustomersAsync();

            RecurringInvoiceId = schedule.Id;
            Name = schedule.Name;
            SelectedCustomerId = schedule.CustomerId;
            // If the customer is not in the loaded list, SelectedCustomer is null and the page
            // shows no customer chosen.
            SelectedCustomer = Customers.FirstOrDefault(c => c.Id == schedule.CustomerId);
            Notes = schedule.Notes;
            Terms = schedule.Terms;
            ApplyTax = schedule.ApplyTax;
            // A null stored rate loads as 0, so TaxAmount stays 0 even with ApplyTax on.
            TaxRate = schedule.TaxRate ?? 0;
            PaymentTermsDays = schedule.PaymentTermsDays;
            Status = schedule.Status;
            CanEdit = schedule.CanEdit;
            // Frequency is set before StartDate so that ShowDayOfMonth reflects the loaded
            // frequency when OnStartDateChanged runs.
            Frequency = schedule.Frequency;
            Interval = schedule.Interval;
            StartDate = schedule.StartDate.ToDateTime(TimeOnly.MinValue);
            // Assigned after StartDate, so the stored day replaces any day the start-date hook
            // copied in; a null day falls back to the 1st.
            DayOfMonth = schedule.DayOfMonth ?? 1;
            DayOfWeek = schedule.DayOfWeek ?? DayOfWeek.Monday;
            AutoSend = schedule.AutoSend;
            SendMode = schedule.SendMode;
            SendOffsetDays = schedule.SendOffsetDays;
            CcEmail = schedule.CcEmail;
            BccEmail = schedule.BccEmail;
            DaysBeforeDue = schedule.DaysBeforeDue;

            // A stored end date takes precedence over an occurrence count if both are present.
            if (schedule.EndDate.HasValue)
            {
                EndType = RecurringEndType.OnDate;
                EndDate = schedule.EndDate.Value.ToDateTime(TimeOnly.MinValue);
            }
            else if (schedule.EndAfterOccurrences.HasValue)
            {
                EndType = RecurringEndType.AfterOccurrences;
                EndAfterOccurrences = schedule.EndAfterOccurrences.Value;
            }
            else
            {
                EndType = RecurringEndType.Never;
            }

            // Example: 45 shows "Net 45", while a count with no matching label, such as 20, shows
            // "Net 30".
            SelectedPaymentTerms = PaymentTermsDays switch
            {
                0 => "Due on Receipt",
                10 => "Net 10",
                15 => "Net 15",
                30 => "Net 30",
                45 => "Net 45",
                60 => "Net 60",
                90 => "Net 90",
                _ => "Net 30"
            };

            // Rows from the query are wired so that their installment buttons reach this view
            // model.
            LineItems.Clear();
            foreach (var item in schedule.TemplateLineItems)
            {
                var lineItem = RecurringInvoiceLineItemViewModel.FromDto(item);
                WireLineItem(lineItem);
                LineItems.Add(lineItem);
            }

            // Set explicitly because the DayOfMonth assignment marks a user edit only when the
            // value actually changes; a stored day must not follow later start-date changes.
            _dayOfMonthEditedByUser = true;
            // Reset after all the assignments, since each one above ran a change hook that set it
            // true.
            HasUnsavedChanges = false;
            UpdateCalculatedProperties();
            UpdateSchedulePreview();
        }
        catch (Exception ex)
        {
            SetError("Failed to load recurring invoice: " + ex.Message);
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Date fields go in under the sync flag. PaymentTermsDays is set to 30 without touching
    /// SelectedPaymentTerms, whose default already reads "Net 30".
    /// </summary>
    [RelayCommand]
    private async Task InitializeNewScheduleAsync()
    {
        IsLoading = true;
        ClearError();
        try
        {
            await LoadCustomersAsync();

            // Suppressed while the date fields are filled in below, so that
            // DayOfMonth keeps its own control and defaults to the start date's day.
            _dayOfMonthEditedByUser = false;
            _syncingDayOfMonth = true;
            // Setting today copies its day into DayOfMonth through OnStartDateChanged; the lines
            // below set the day again, so it is right even when StartDate was already today and no
            // hook fired.
            StartDate = DateTime.Today;
            Frequency = ScheduleFrequency.Monthly;
            Interval = 1;
            DayOfMonth = DateTime.Today.Day;
            // Cleared so that later DayOfMonth changes count as user edits again.
            _syncingDayOfMonth = false;

            PaymentTermsDays = 30;
            Status = RecurringInvoiceStatus.Active;
            CanEdit = true;
            // Cleared last, because the setters above marked changes.
            HasUnsavedChanges = false;
            UpdateSchedulePreview();
        }
        catch (Exception ex)
        {
            SetError("Failed to initialize: " + ex.Message);
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Copies customer, notes, terms, tax and lines from an existing invoice into an unsaved
    /// monthly schedule that starts today with no end. The schedule stays new because
    /// RecurringInvoiceId is never set.
    /// </summary>
    private async Task PopulateFromInvoiceAsync(RenlaRa.Application.Invoices.DTOs.InvoiceDto sourceInvoice)
    {
        IsLoading = true;
        ClearError();
        try
        {
            await LoadCustomersAsync();
            SelectedCustomerId = sourceInvoice.CustomerId;
            SelectedCustomer = Customers.FirstOrDefault(c => c.Id == sourceInvoice.CustomerId);
            // The name is the invoice's customer name behind a fixed prefix; the user can rename
            // it before saving.
            Name = "Recurring - " + sourceInvoice.CustomerName;
            Notes = sourceInvoice.Notes;
            Terms = sourceInvoice.Terms;
            ApplyTax = sourceInvoice.ApplyTax;
            TaxRate = sourceInvoice.TaxRate ?? 0;
            Frequency = ScheduleFrequency.Monthly;
            Interval = 1;
            StartDate = DateTime.Today;
            EndType = RecurringEndType.Never;

            LineItems.Clear();
            // Lines are numbered 1, 2, 3 in invoice order; the Id is not copied from the invoice
            // line, so OnLineItemSaved and the create request treat each one as new.
            var lineNumber = 1;
            foreach (var item in sourceInvoice.LineItems)
            {
                var lineItem = new RecurringInvoiceLineItemViewModel
                {
                    LineNumber = lineNumber++,
                    ServiceId = item.ServiceId,
                    ServiceName = item.ServiceName,
                    Description = item.Description,
                    Details = item.Details,
                    Quantity = item.Quantity,
                    UnitLabel = item.UnitLabel,
                    Rate = item.Rate,
                    CategoryId = item.CategoryId,
                    CategoryName = item.CategoryName,
                    IsTaxable = item.IsTaxable
                };
                WireLineItem(lineItem);
                LineItems.Add(lineItem);
            }

            // Marked unsaved because nothing from the invoice has been stored as a schedule yet.
            HasUnsavedChanges = true;
            UpdateCalculatedProperties();
        }
        catch (Exception ex)
        {
            SetError("Failed to populate from invoice: " + ex.Message);
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Each query result is reduced to a lookup DTO, with its summary text going into Address.
    /// </summary>
    private async Task LoadCustomersAsync()
    {
        var items = await _mediator.Send(new GetCustomersQuery(false, true));
        // Cleared before refilling, so repeated loads do not duplicate customers.
        Customers.Clear();
        foreach (var c in items)
        {
            Customers.Add(new CustomerLookupDto
            {
                Id = c.Id,
                Name = c.Name,
                ContactName = c.ContactName,
                Email = c.Email,
                Address = c.Summary,
                IsActive = c.IsActive
            });
        }
    }

    /// <summary>
    /// Keeps the id in step with the object, including clearing it when the selection is cleared,
    /// which then fails validation.
    /// </summary>
    partial void OnSelectedCustomerChanged(CustomerLookupDto? value)
    {
        SelectedCustomerId = value?.Id;
        OnPropertyChanged(nameof(HasSelectedCustomer));
        HasUnsavedChanges = true;
    }

    partial void OnApplyTaxChanged(bool value)
    {
        HasUnsavedChanges = true;
        UpdateCalculatedProperties();
    }

    /// <summary>
    /// TaxRateDisplay depends on the rate, so it is raised here along with the totals.
    /// </summary>
    partial void OnTaxRateChanged(decimal value)
    {
        HasUnsavedChanges = true;
        OnPropertyChanged(nameof(TaxRateDisplay));
        UpdateCalculatedProperties();
    }

    /// <summary>
    /// The visibility flags and the description are computed from Frequency, so they are raised by
    /// hand before the preview is rebuilt.
    /// </summary>
    partial void OnFrequencyChanged(ScheduleFrequency value)
    {
        OnPropertyChanged(nameof(ShowDayOfMonth));
        OnPropertyChanged(nameof(ShowDayOfWeek));
        OnPropertyChanged(nameof(ShowInterval));
        OnPropertyChanged(nameof(ScheduleDescription));
        UpdateSchedulePreview();
        HasUnsavedChanges = true;
    }

    partial void OnIntervalChanged(int value)
    {
        OnPropertyChanged(nameof(ScheduleDescription));
        UpdateSchedulePreview();
        HasUnsavedChanges = true;
    }

    /// <summary>
    /// Changing the start date keeps the month-day in step with it (unless the
    /// day-of-month picker has been used), so the first occurrence falls on or
    /// just after the start date rather than a month early.
    /// </summary>
    partial void OnStartDateChanged(DateTime? value)
    {
        // Example: moving the start date to the 20th copies 20 into DayOfMonth, and the sync flag
        // stops that write from counting as a user edit.
        if (value.HasValue && !_dayOfMonthEditedByUser && ShowDayOfMonth)
        {
            _syncingDayOfMonth = true;
            DayOfMonth = value.Value.Day;
            _syncingDayOfMonth = false;
        }

        UpdateSchedulePreview();
        HasUnsavedChanges = true;
    }

    partial void OnEndTypeChanged(RecurringEndType value)
    {
        OnPropertyChanged(nameof(ShowEndDate));
        OnPropertyChanged(nameof(ShowEndAfterOccurrences));
        UpdateSchedulePreview();
        HasUnsavedChanges = true;
    }

    partial void OnEndDateChanged(DateTime? value)
    {
        UpdateSchedulePreview();
        HasUnsavedChanges = true;
    }

    partial void OnEndAfterOccurrencesChanged(int value)
    {
        UpdateSchedulePreview();
        HasUnsavedChanges = true;
    }

    /// <summary>
    /// True once the user has chosen a day-of-month themselves. Until then the day
    /// tracks the start date, so opening the editor shows a sensible day rather
    /// than the domain default.
    /// </summary>
    private bool _dayOfMonthEditedByUser;
    /// <summary>
    /// Set around programmatic DayOfMonth writes so that OnDayOfMonthChanged can tell them apart
    /// from picker changes.
    /// </summary>
    private bool _syncingDayOfMonth;

    partial void OnDayOfMonthChanged(int value)
    {
        // Any change made outside a sync block locks the day against later start-date changes.
        if (!_syncingDayOfMonth)
        {
            _dayOfMonthEditedByUser = true;
        }

        OnPropertyChanged(nameof(ScheduleDescription));
        UpdateSchedulePreview();
        HasUnsavedChanges = true;
    }

    partial void OnDayOfWeekChanged(DayOfWeek value)
    {
        OnPropertyChanged(nameof(ScheduleDescription));
        UpdateSchedulePreview();
        HasUnsavedChanges = true;
    }

    /// <summary>
    /// Example: "Net 60" stores 60, and a label outside the list stores 30.
    /// </summary>
    partial void OnSelectedPaymentTermsChanged(string value)
    {
        PaymentTermsDays = value switch
        {
            "Due on Receipt" => 0,
            "Net 10" => 10,
            "Net 15" => 15,
            "Net 30" => 30,
            "Net 45" => 45,
            "Net 60" => 60,
            "Net 90" => 90,
            _ => 30
        };
        HasUnsavedChanges = true;
    }

    partial void OnSendModeChanged(InvoiceSendMode value)
    {
        // Manual is the only no-automation state. Keep the legacy AutoSend flag in step so the
        // generation service, which still reads it, agrees with this setting.
        OnPropertyChanged(nameof(DeliverySummary));
        OnPropertyChanged(nameof(IsAutoSendConfigured));
        AutoSend = value != InvoiceSendMode.Manual;
        HasUnsavedChanges = true;
    }

    partial void OnSendOffsetDaysChanged(int value)
    {
        // Only the summary text depends on the offset.
        OnPropertyChanged(nameof(DeliverySummary));
        HasUnsavedChanges = true;
    }

    #endregion

    /// <summary>
    /// Validation runs first and shows the first failing rule. A new schedule sends everything,
    /// lines included. An existing one sends an update without customer, frequency, start date or
    /// lines, because lines are stored one at a time as they are edited.
    /// </summary>
    [RelayCommand]
    private async Task SaveAsync()
    {
        if (!ValidateSchedule())
        {
            return;
        }

        IsLoading = true;
        ClearError();

        try
        {
            if (IsNewSchedule)
            {
                // The null-forgiving reads rely on ValidateSchedule having confirmed a customer;
                // StartDate is not validated but is set by every load path.
                var createRequest = new CreateRecurringInvoiceRequest
                {
                    CustomerId = SelectedCustomerId!.Value,
                    Name = Name!,
                    Frequency = Frequency,
                    Interval = Interval,
                    StartDate = DateOnly.FromDateTime(StartDate!.Value),
                    EndDate = EndType == RecurringEndType.OnDate && EndDate.HasValue ? DateOnly.FromDateTime(EndDate.Value.Date) : null,
                    EndAfterOccurrences = EndType == RecurringEndType.AfterOccurrences ? EndAfterOccurrences : null,
                    DayOfMonth = ShowDayOfMonth ? DayOfMonth : null,
                    DayOfWeek = ShowDayOfWeek ? DayOfWeek : null,
                    AutoSend = AutoSend,
                    SendMode = SendMode,
                    SendOffsetDays = SendOffsetDays,
                    CcEmail = CcEmail,
                    BccEmail = BccEmail,
                    DaysBeforeDue = DaysBeforeDue,
                    PaymentTermsDays = PaymentTermsDays,
                    Notes = Notes,
                    Terms = Terms,
                    TaxRate = ApplyTax ? TaxRate : null,
                    ApplyTax = ApplyTax,
                    LineItems = LineItems.Select(li => li.ToCreateRequest()).ToList()
                };

                var created = await _mediator.Send(new CreateRecurringInvoiceCommand(createRequest));
                // Storing the new id switches the page into edit mode, so the catch-up check and
                // later line actions have a schedule to target.
                RecurringInvoiceId = created.Id;
            }
            else
            {
                // The Clear flags tell the update to null a stored end field. Example: switching
                // from OnDate to Never sends a null EndDate with both ClearEndDate and
                // ClearEndAfterOccurrences true.
                var updateRequest = new UpdateRecurringInvoiceRequest
                {
                    Name = Name,
                    Interval = Interval,
                    EndDate = EndType == RecurringEndType.OnDate && EndDate.HasValue ? DateOnly.FromDateTime(EndDate.Value.Date) : null,
                    ClearEndDate = EndType != RecurringEndType.OnDate,
                    EndAfterOccurrences = EndType == RecurringEndType.AfterOccurrences ? EndAfterOccurrences : null,
                    ClearEndAfterOccurrences = EndType != RecurringEndType.AfterOccurrences,
                    DayOfMonth = ShowDayOfMonth ? DayOfMonth : null,
                    DayOfWeek = ShowDayOfWeek ? DayOfWeek : null,
                    AutoSend = AutoSend,
                    SendMode = SendMode,
                    SendOffsetDays = SendOffsetDays,
                    CcEmail = CcEmail,
                    BccEmail = BccEmail,
                    DaysBeforeDue = DaysBeforeDue,
                    PaymentTermsDays = PaymentTermsDays,
                    Notes = Notes,
                    Terms = Terms,
                    TaxRate = ApplyTax ? TaxRate : null,
                    ApplyTax = ApplyTax
                };

                await _mediator.Send(new UpdateRecurringInvoiceCommand(RecurringInvoiceId!.Value, updateRequest));
            }

            // Cleared before the catch-up check, so the prompt opens on a page that counts as
            // saved.
            HasUnsavedChanges = false;

            // A schedule whose first invoice falls on a date that has already passed
            // is a backdated schedule. Offer to create that invoice now rather than
            // leaving it to the next scheduled job, so the user is not left wondering
            // why nothing appeared.
            if (await ShouldOfferBackdatedCatchUpAsync())
            {
                // Loading is ended here because the page stays open for the prompt rather than
                // navigating away.
                IsLoading = false;
                IsCatchUpPromptOpen = true;
                return;
            }

            // The normal exit: the host callback runs, then the list page is shown.
            OnSaved?.Invoke();
            _navigationService.NavigateTo("RecurringInvoices");
        }
        catch (Exception ex)
        {
            SetError("Failed to save: " + ex.Message);
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// True when the schedule being edited has never run and its first invoice is dated
    /// today or earlier - a backdated schedule the user may well believe is broken.
    /// </summary>
    private async Task<bool> ShouldOfferBackdatedCatchUpAsync()
    {
        // Re-reads the stored schedule because GeneratedCount and NextGenerationDate come from the
        // server, not from the editor's fields.
        if (RecurringInvoiceId is not Guid id)
        {
            return false;
        }

        try
        {
            var schedule = await _mediator.Send(new GetRecurringInvoiceByIdQuery(id));
            if (schedule is null)
            {
                return false;
            }
            if (schedule.GeneratedCount > 0)
            {
                // Already ran at least once; offering again would invite duplicates.
                return false;
            }
            // Only active schedules are offered a catch-up.
            if (schedule.Status != RecurringInvoiceStatus.Active)
            {
                return false;
            }

            var today = DateOnly.FromDateTime(DateTime.Today);
            // Example: saving today with a NextGenerationDate of yesterday, or of today, offers
            // the catch-up; tomorrow does not.
            if (schedule.NextGenerationDate > today)
            {
                return false;
            }

            var firstInvoiceDate = schedule.NextGenerationDate.ToString("MMMM d, yyyy");
            // The note combines the editor's SendMode with the system setting to cover three
            // outcomes: a draft, an emailed invoice, or one queued with nothing sent.
            var deliveryNote = SendMode == InvoiceSendMode.Manual
                ? "It will be created as a draft for you to send."
                : IsAutomaticSendingEnabled
                    ? $"It will be created and emailed to {SelectedCustomer?.Name ?? "the customer"}."
                    : "It will be created and queued, but automatic sending is switched off "
                      + "so no email will go out.";

            CatchUpPromptText =
                $"This schedule's first invoice is dated {firstInvoiceDate}, which has "
                + $"already passed. Create it now?\n\n{deliveryNote}";
            return true;
        }
        catch
        {
            // Any failure just skips the prompt, so the save still completes and navigates away.
            return false;
        }
    }

    /// <summary>Whether automatic generation and delivery are enabled in system settings.</summary>
    private bool IsAutomaticSendingEnabled =>
        App.GetService<RenlaRa.Application.Common.Interfaces.IEmailConfigurationProvider>()
            ?.AutomaticInvoiceSendingEnabled ?? true;

    /// <summary>Catch-up prompt confirmed: generate the overdue installments now.</summary>
    [RelayCommand]
    private async Task ConfirmCatchUpAsync()
    {
        // Needs a stored id; the prompt opens only after a successful save, which sets one.
        if (RecurringInvoiceId is not Guid id)
        {
            return;
        }

        IsCatchingUp = true;
        CatchUpResultText = string.Empty;

        try
        {
            // Generates for this one schedule id; the result reports counts and error messages.
            var result = await _mediator.Send(new GenerateRecurringInvoicesCommand(id));

            // Shows the first error message, or a generic one when only the count is set, then
            // closes the prompt and stays on the page.
            if (result.ErrorCount > 0)
            {
                SetError(result.Errors.Count > 0
                    ? result.Errors[0]
                    : "Could not create the invoice.");
                IsCatchUpPromptOpen = false;
                return;
            }
            // Zero generated is not an error; the text records it and the page still navigates
            // away.
            if (result.InvoicesGenerated == 0)
            {
                CatchUpResultText = "Nothing was due after all.";
            }
            else
            {
                var sendNote = SendMode == InvoiceSendMode.Manual
                    ? " It is waiting as a draft."
                    : IsAutomaticSendingEnabled
                        ? " Delivery has been queued."
                        : " Delivery is queued, but automatic sending is switched off so no email went out.";

                // Example: 1 gives "1 invoice created." and 3 gives "3 invoices created.", each
                // followed by the send note.
                CatchUpResultText = result.InvoicesGenerated == 1
                    ? $"1 invoice created.{sendNote}"
                    : $"{result.InvoicesGenerated} invoices created.{sendNote}";
            }

            IsCatchUpPromptOpen = false;
            OnSaved?.Invoke();
            _navigationService.NavigateTo("RecurringInvoices");
        }
        catch (Exception ex)
        {
            SetError("Could not create the invoice: " + ex.Message);
            IsCatchUpPromptOpen = false;
        }
        finally
        {
            // Cleared on every path, including failures.
            IsCatchingUp = false;
        }
    }

    /// <summary>Catch-up prompt declined: leave the overdue period for the scheduler.</summary>
    [RelayCommand]
    private void DeclineCatchUp()
    {
        // Declining leaves the page the same way as a save with no catch-up.
        IsCatchUpPromptOpen = false;
        OnSaved?.Invoke();
        _navigationService.NavigateTo("RecurringInvoices");
    }

    [RelayCommand]
    private void Cancel()
    {
        // Unsaved field edits are dropped without a prompt; per-line changes already sent to the
        // server stay.
        OnCancelled?.Invoke();
        _navigationService.NavigateTo("RecurringInvoices");
    }

    // Warns in advance, rather than after saving, when the first period is skipped.
    public ObservableCollection<string> SchedulePreview { get; } = new();

    /// <summary>
    /// Number of upcoming dates listed in the preview.
    /// </summary>
    private const int SchedulePreviewCount = 3;

    [ObservableProperty]
    private bool _showsSkipWarning;

    [ObservableProperty]
    private string _skipWarningText = string.Empty;

    [ObservableProperty]
    private bool _isCatchUpPromptOpen;

    [ObservableProperty]
    private string _catchUpPromptText = string.Empty;

    [ObservableProperty]
    private string _catchUpResultText = string.Empty;

    [ObservableProperty]
    private bool _isCatchingUp;

    /// <summary>
    /// Rebuilds the preview from the current fields after each change. It creates a domain schedule
    /// in memory only, named "Preview" and given a new customer id when none is selected. It then
    /// applies the interval, day and end settings and asks that schedule for the next three dates.
    /// </summary>
    private void UpdateSchedulePreview()
    {
        SchedulePreview.Clear();
        ShowsSkipWarning = false;
        SkipWarningText = string.Empty;

        // Without a start date there is nothing to preview; HasSchedulePreview is still raised so
        // the panel hides.
        if (!StartDate.HasValue)
        {
            OnPropertyChanged(nameof(HasSchedulePreview));
            return;
        }

        try
        {
            var schedule = RecurringInvoice.Create(
                SelectedCustomer?.Id is Guid customerId
                    ? new Domain.Customers.CustomerId(customerId)
                    : Domain.Customers.CustomerId.New(),
                "Preview",
                Frequency,
                DateOnly.FromDateTime(StartDate.Value),
                30, false, 0);

            if (Interval > 1) schedule.SetInterval(Interval);
            // Only one day setting is applied, matching what save sends.
            if (ShowDayOfMonth) schedule.SetDayOfMonth(DayOfMonth);
            else if (ShowDayOfWeek) schedule.SetDayOfWeek(DayOfWeek);

            // An OnDate end with no date chosen leaves the preview open-ended.
            if (EndType == RecurringEndType.AfterOccurrences)
                schedule.SetEndAfterOccurrences(EndAfterOccurrences);
            else if (EndType == RecurringEndType.OnDate && EndDate.HasValue)
                schedule.SetEndDate(DateOnly.FromDateTime(EndDate.Value));

            foreach (var date in schedule.PreviewNextGenerationDates(SchedulePreviewCount))
            {
                SchedulePreview.Add(date.ToString("MMM d, yyyy"));
            }

            // When the domain reports that the start date's period is skipped, the warning names
            // both the first preview date and the start date, so the user sees the gap before
            // saving.
            if (schedule.FirstGenerationSkipsCurrentPeriod && SchedulePreview.Count > 0)
            {
                ShowsSkipWarning = true;
                SkipWarningText =
                    $"The first invoice will be created on {SchedulePreview[0]}. " +
                    $"The period containing your start date " +
                    $"({StartDate.Value:MMM d, yyyy}) is skipped.";
            }
        }
        catch (Exception)
        {
            // Any exception from the domain calls empties the preview rather than leaving a
            // partial list.
            SchedulePreview.Clear();
            ShowsSkipWarning = false;
            SkipWarningText = string.Empty;
        }

        OnPropertyChanged(nameof(HasSchedulePreview));
    }

    /// <summary>
    /// Raised at the end of UpdateSchedulePreview, because changes to the collection do not notify
    /// this computed property.
    /// </summary>
    public bool HasSchedulePreview => SchedulePreview.Count > 0;

    /// <summary>
    /// Checks run in order and stop at the first failure, whose message goes to SetError. End and
    /// start are compared as full DateTime values, and that rule is skipped when either date is
    /// missing.
    /// </summary>
    private bool ValidateSchedule()
    {
        if (!SelectedCustomerId.HasValue)
        {
            SetError("Please select a customer.");
            return false;
        }
        if (string.IsNullOrWhiteSpace(Name))
        {
            SetError("Schedule name is required.");
            return false;
        }
        if (EndType == RecurringEndType.OnDate && EndDate.HasValue && StartDate.HasValue && EndDate.Value < StartDate.Value)
        {
            SetError("End date must be on or after start date.");
            return false;
        }
        // A count of 0 or less fails only when the occurrence end type is chosen.
        if (EndType == RecurringEndType.AfterOccurrences && EndAfterOccurrences < 1)
        {
            SetError("End after occurrences must be at least 1.");
            return false;
        }
        return true;
    }

    #region Line Item Commands

    /// <summary>
    /// Clearing the edit target marks the dialog's result as a new line. The dialog's initialize
    /// command is started without awaiting, so the dialog opens while it loads.
    /// </summary>
    [RelayCommand]
    private void AddLineItem()
    {
        _editingLineItem = null;
        LineItemDialogViewModel = new RecurringLineItemDialogViewModel(_mediator)
        {
            OnSaved = OnLineItemSaved,
            OnCancelled = CloseLineItemDialog
        };
        LineItemDialogViewModel.InitializeCommand.ExecuteAsync(null);
        IsLineItemDialogOpen = true;
    }

    /// <summary>
    /// The row a dialog is editing; it lets the row be found again when its id is still empty on an
    /// unsaved schedule.
    /// </summary>
    private RecurringInvoiceLineItemViewModel? _editingLineItem;

    /// <summary>
    /// Handles the dialog result on three paths. A new line on a saved schedule is added on the
    /// server and takes the server's id. An existing line on a saved schedule goes through
    /// installment actions, and the rows are re-read if that fails. On an unsaved schedule the
    /// change stays local until the create request.
    /// </summary>
    private async void OnLineItemSaved(RecurringInvoiceLineItemViewModel lineItem)
    {
        CloseLineItemDialog();

        // A line added while the schedule's installments are already billing is added to the
        // saved schedule at once, so the next generated invoice carries it.
        var addedToSavedSchedule = false;
        // An empty id marks a line never stored on the server.
        if (RecurringInvoiceId.HasValue && lineItem.Id == Guid.Empty)
        {
            try
            {
                var created = await _mediator.Send(new Application.RecurringInvoices.Commands.AddLineItem.AddRecurringInvoiceLineItemCommand(
                    RecurringInvoiceId.Value,
                    lineItem.ToCreateRequest()));
                // Storing the server id lets later edits and removals address this line.
                lineItem.Id = created.Id;
                addedToSavedSchedule = true;
            }
            catch (Exception ex)
            {
                SetError("Failed to add line item: " + ex.Message);
                return;
            }
        }
        else if (RecurringInvoiceId.HasValue)
        {
            // Editing an existing installment re-renders the drafts it has already produced.
            try
            {
                await _installmentActions.SaveLineEditAsync(RecurringInvoiceId.Value, lineItem);
            }
            catch (Exception ex)
            {
                SetError("Failed to save line item: " + ex.Message);
                await RefreshLineItemsAsync();
                return;
            }
        }

        // Matches by server id first, then by the row being edited. Example: editing row 2 of an
        // unsaved schedule, whose id is empty, finds it through _editingLineItem and replaces it
        // at index 1.
        var existingItem = LineItems.FirstOrDefault(li => li.Id == lineItem.Id && lineItem.Id != Guid.Empty)
            ?? (_editingLineItem != null && LineItems.Contains(_editingLineItem) ? _editingLineItem : null);
        _editingLineItem = null;
        if (existingItem != null)
        {
            var index = LineItems.IndexOf(existingItem);
            LineItems[index] = lineItem;
        }
        else
        {
            // Example: with three rows present, an appended row becomes number 4; it is also wired
            // for its buttons.
            lineItem.LineNumber = LineItems.Count + 1;
            WireLineItem(lineItem);
            LineItems.Add(lineItem);
        }
        HasUnsavedChanges = true;
        UpdateCalculatedProperties();

        // For a saved installment line this re-reads the rows and, when the line was just added,
        // offers the draft picker.
        await OnInstallmentLineSavedAsync(lineItem, addedToSavedSchedule);
    }

    /// <summary>
    /// Serves both as the close step after a save and as the cancel callback.
    /// </summary>
    private void CloseLineItemDialog()
    {
        IsLineItemDialogOpen = false;
        LineItemDialogViewModel = null;
    }

    [RelayCommand]
    private void RemoveSelectedLineItem()
    {
        if (SelectedLineItem != null)
            RemoveLineItemInternal(SelectedLineItem);
    }

    /// <summary>
    /// Example: removing row 2 of three makes the old row 3 number 2.
    /// </summary>
    private void RenumberLineItems()
    {
        for (var i = 0; i < LineItems.Count; i++)
            LineItems[i].LineNumber = i + 1;
    }

    #endregion

    #region Delete Commands

    [RelayCommand]
    private void ShowDeleteDialog()
    {
        IsDeleteDialogOpen = true;
    }

    [RelayCommand]
    private async Task ConfirmDeleteAsync()
    {
        // A schedule with no stored id has nothing to delete.
        if (!RecurringInvoiceId.HasValue) return;

        IsLoading = true;
        ClearError();

        try
        {
            // The dialog closes and the page changes only after the delete succeeds; on failure
            // the dialog stays open with the error.
            await _mediator.Send(new DeleteRecurringInvoiceCommand(RecurringInvoiceId.Value));
            IsDeleteDialogOpen = false;
            _navigationService.NavigateTo("RecurringInvoices");
        }
        catch (Exception ex)
        {
            SetError("Failed to delete: " + ex.Message);
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void CancelDelete()
    {
        IsDeleteDialogOpen = false;
    }

    #endregion

    [RelayCommand]
    private void EditLineItem(RecurringInvoiceLineItemViewModel lineItem)
    {
        // Null is ignored, since the command can be invoked with no parameter.
        if (lineItem == null) return;
        _editingLineItem = lineItem;

        LineItemDialogViewModel = new RecurringLineItemDialogViewModel(_mediator)
        {
            OnSaved = OnLineItemSaved,
            OnCancelled = CloseLineItemDialog
        };
        // Loading the row before initializing lets the dialog start from that row's values.
        LineItemDialogViewModel.LoadForEdit(lineItem);
        LineItemDialogViewModel.InitializeCommand.ExecuteAsync(null);
        IsLineItemDialogOpen = true;
    }

    [RelayCommand]
    private void RemoveLineItem(RecurringInvoiceLineItemViewModel lineItem)
    {
        if (lineItem == null) return;
        RemoveLineItemInternal(lineItem);
    }

    /// <summary>
    /// Persisted rows on a saved schedule are removed on the server first, and if that fails the
    /// row stays in the list. Rows never stored are removed locally only.
    /// </summary>
    private async void RemoveLineItemInternal(RecurringInvoiceLineItemViewModel lineItem)
    {
        if (RecurringInvoiceId.HasValue && lineItem.Id != Guid.Empty)
        {
            try
            {
                await _mediator.Send(new Application.RecurringInvoices.Commands.RemoveLineItem.RemoveRecurringInvoiceLineItemCommand(
                    RecurringInvoiceId.Value, lineItem.Id));
            }
            catch (Exception ex)
            {
                SetError("Failed to remove line item: " + ex.Message);
                return;
            }
        }

        LineItems.Remove(lineItem);
        RenumberLineItems();
        HasUnsavedChanges = true;
        UpdateCalculatedProperties();
    }

    /// <summary>
    /// The totals and formatted values are computed properties with no change events of their own,
    /// so every change to lines or tax raises them here.
    /// </summary>
    private void UpdateCalculatedProperties()
    {
        OnPropertyChanged(nameof(Subtotal));
        OnPropertyChanged(nameof(TaxableSubtotal));
        OnPropertyChanged(nameof(TaxAmount));
        OnPropertyChanged(nameof(Total));
        OnPropertyChanged(nameof(FormattedSubtotal));
        OnPropertyChanged(nameof(FormattedTaxableSubtotal));
        OnPropertyChanged(nameof(FormattedTaxAmount));
        OnPropertyChanged(nameof(FormattedTotal));
        OnPropertyChanged(nameof(HasLineItems));
    }

    /// <summary>
    /// Example: 1 gives "1st", 2 gives "2nd" and 23 gives "23rd", but 11 to 13 give "11th" to
    /// "13th" and 112 gives "112th"; zero and negative numbers come back with no suffix.
    /// </summary>
    private static string GetOrdinal(int number)
    {
        if (number <= 0) return number.ToString();
        var mod100 = number % 100;
        if (mod100 >= 11 && mod100 <= 13) return $"{number}th";
        return number switch
        {
            _ when number % 10 == 1 => $"{number}st",
            _ when number % 10 == 2 => $"{number}nd",
            _ when number % 10 == 3 => $"{number}rd",
            _ => $"{number}th"
        };
    }

    #region Installment actions

    /// <summary>
    /// True while the draft picker dialog is showing.
    /// </summary>
    public bool IsDraftPickerOpen => DraftPicker is not null;

    /// <summary>
    /// Setting or clearing it also raises IsDraftPickerOpen through the generated notification.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsDraftPickerOpen))]
    private InstallmentDraftPickerViewModel? _draftPicker;

    /// <summary>
    /// Connects a row's per-installment buttons to the matching recurring actions.
    /// Headers and one-time rows have none, so their buttons simply never show.
    /// </summary>
    private void WireLineItem(RecurringInvoiceLineItemViewModel lineItem)
    {
        lineItem.OnEditRequested = EditLineItem;
        lineItem.OnDeleteRequested = RemoveLineItem;
        // A manual add reports when there are no drafts, unlike the automatic offer made after a
        // save.
        lineItem.OnAddToDraftsRequested = li =>
            _ = OpenDraftPickerAsync(li, "Add the next installment to which drafts?", showNoneMessage: true);
        lineItem.OnRenewRequested = OpenRenewDialog;
        // Dismiss goes straight to the server and then re-reads the rows.
        lineItem.OnDismissRequested = li => _ = RunLineActionAsync(id => _installmentActions.DismissAsync(id, li));
    }

    /// <summary>
    /// Renew uses a separate dialog callback, so its result bypasses OnLineItemSaved; it goes to
    /// installment actions, followed by a row refresh.
    /// </summary>
    private void OpenRenewDialog(RecurringInvoiceLineItemViewModel lineItem)
    {
        LineItemDialogViewModel = new RecurringLineItemDialogViewModel(_mediator)
        {
            OnRenewSaved = renewed =>
            {
                CloseLineItemDialog();
                _ = RunLineActionAsync(id => _installmentActions.RenewAsync(id, renewed));
            },
            OnCancelled = CloseLineItemDialog
        };

        LineItemDialogViewModel.LoadForRenew(lineItem);
        LineItemDialogViewModel.InitializeCommand.ExecuteAsync(null);
        IsLineItemDialogOpen = true;
    }

    /// <summary>
    /// Runs an installment action against the saved schedule and refreshes the rows afterwards.
    /// </summary>
    private async Task RunLineActionAsync(Func<Guid, Task> action)
    {
        // Actions need a stored schedule; on a new schedule they do nothing.
        if (RecurringInvoiceId is not Guid id)
        {
            return;
        }

        try
        {
            await action(id);
        }
        catch (Exception ex)
        {
            SetError("Failed to update installment billing: " + ex.Message);
        }

        // The refresh runs even after a failure, so the rows show what the server actually holds.
        await RefreshLineItemsAsync();
    }

    /// <summary>
    /// Opens the draft picker for one installment.
    /// </summary>
    /// <param name="showNoneMessage">
    /// When there is nothing to add to, explain why rather than doing nothing silently.
    /// After a save this is false - most schedules have no drafts yet and that is normal.
    /// </param>
    private async Task OpenDraftPickerAsync(
        RecurringInvoiceLineItemViewModel lineItem, string title, bool showNoneMessage)
    {
        // Only installment rows on a saved schedule can be added to drafts.
        if (RecurringInvoiceId is not Guid id || !lineItem.IsInstallment)
        {
            return;
        }

        try
        {
            var picker = await _installmentActions.CreateDraftPickerAsync(id, lineItem.Id, title);
            // A null picker means there are no drafts to choose from.
            if (picker is null)
            {
                if (showNoneMessage)
                {
                    SetError("There are no draft invoices for this customer to add the installment to.");
                }
                return;
            }

            // Completion closes the picker and re-reads the rows; cancelling only closes it.
            picker.Completed = async _ =>
            {
                DraftPicker = null;
                await RefreshLineItemsAsync();
            };
            picker.Cancelled = () => DraftPicker = null;
            DraftPicker = picker;
        }
        catch (Exception ex)
        {
            SetError("Failed to load drafts: " + ex.Message);
        }
    }

    /// <summary>Re-reads the schedule's stored lines, which reflect any action just taken.</summary>
    private async Task RefreshLineItemsAsync()
    {
        if (RecurringInvoiceId is not Guid id)
        {
            return;
        }

        try
        {
            // Rows are rebuilt from scratch and rewired, so earlier row objects, including a
            // selected one, are dropped; HasUnsavedChanges is left as it was.
            var current = await _installmentActions.GetLinesAsync(id);
            LineItems.Clear();
            foreach (var line in current)
            {
                var row = RecurringInvoiceLineItemViewModel.FromDto(line);
                WireLineItem(row);
                LineItems.Add(row);
            }
            UpdateCalculatedProperties();
        }
        catch (Exception ex)
        {
            SetError("Failed to refresh line items: " + ex.Message);
        }
    }

    /// <summary>
    /// After an installment line is saved while the schedule exists, its drafts are updated -
    /// but when the line was just added it has no drafts at all, so offer to install it later.
    /// </summary>
    private async Task OnInstallmentLineSavedAsync(RecurringInvoiceLineItemViewModel lineItem, bool addedToSavedSchedule)
    {
        // Plain lines and unsaved schedules need no follow-up.
        if (!RecurringInvoiceId.HasValue || !lineItem.IsInstallment)
        {
            return;
        }

        // Pick up the line's prorated amount, which the server calculates and which the row
        // would otherwise keep showing as zero.
        await RefreshLineItemsAsync();

        // Only a line just added on the server is offered the picker, and the offer is quietly
        // skipped when there are no drafts.
        if (addedToSavedSchedule)
        {
            await OpenDraftPickerAsync(lineItem, "Add this installment to drafts that already exist?", showNoneMessage: false);
        }
    }

    #endregion
}
