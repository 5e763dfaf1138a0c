/*
 * Shows every invoice generated from one recurring invoice schedule, with a header that describes
 * the schedule, running totals and a status line for the next generation. Navigation hands in the
 * schedule's Guid, which starts LoadDataAsync. That method fetches the schedule and then its
 * generated invoices through two mediator queries, copies them into observable properties, and
 * builds one item view model per invoice. Each item calls back into ViewInvoice, and the commands
 * navigate to the invoice detail, the editor or the schedule list.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.RecurringInvoices.DTOs;
using RenlaRa.Application.RecurringInvoices.Queries.GetGeneratedInvoices;
using RenlaRa.Application.RecurringInvoices.Queries.GetRecurringInvoiceById;
using RenlaRa.Desktop.Services;
using System.Collections.ObjectModel;

namespace RenlaRa.Desktop.ViewModels.Invoices;

/// <summary>
/// ViewModel for the Generated Invoices list page.
/// Shows all invoices created from a specific Recurring Invoice.
/// </summary>
public partial class GeneratedInvoicesViewModel : ViewModelBase, INavigationAware
{
    private readonly IMediator _mediator;
    private readonly INavigationService _navigationService;

    /// <summary>
    /// Set only by OnNavigatedTo and then read by both queries and by EditSchedule, so it must be
    /// set before a load runs.
    /// </summary>
    [ObservableProperty]
    private Guid _recurringInvoiceId;

    // Schedule header
    [ObservableProperty]
    private string _scheduleName = string.Empty;

    [ObservableProperty]
    private string _customerName = string.Empty;

    [ObservableProperty]
    private string _scheduleDescription = string.Empty;

    [ObservableProperty]
    private string _startDateFormatted = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AutoSendText))]
    private bool _autoSend;

    [ObservableProperty]
    private int _totalGeneratedCount;

    // Totals
    [ObservableProperty]
    private decimal _totalAmount;

    [ObservableProperty]
    private decimal _totalPaid;

    [ObservableProperty]
    private decimal _totalOutstanding;

    // Schedule status
    [ObservableProperty]
    private string _nextGenerationDateFormatted = string.Empty;

    /// <summary>
    /// Changing any of these three refreshes NextGenerationText, which depends on all of them.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(NextGenerationText))]
    private int _daysUntilNextGeneration;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(NextGenerationText))]
    private bool _isActive;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(NextGenerationText))]
    private bool _hasEnded;

    // Invoices
    public ObservableCollection<GeneratedInvoiceItemViewModel> Invoices { get; } = [];

    // Computed properties
    public bool HasInvoices => Invoices.Count > 0;
    /// <summary>
    /// This reads the collection count and loading and error state, none of which notify it here,
    /// so LoadDataAsync raises it by hand.
    /// </summary>
    public bool ShowEmptyState => !HasInvoices && !IsLoading && !HasError;

    /// <summary>
    /// The "C" format uses the current culture's currency symbol and decimal places.
    /// </summary>
    public string FormattedTotalAmount => TotalAmount.ToString("C");
    public string FormattedTotalPaid => TotalPaid.ToString("C");
    public string FormattedTotalOutstanding => TotalOutstanding.ToString("C");

    public string NextGenerationText
    {
        get
        {
            // The checks run in this order: an ended schedule reads as completed even if it is
            // also inactive, and a paused one never shows a day count.
            if (HasEnded)
                return "Schedule completed";
            if (!IsActive)
                return "Schedule paused";

            var days = DaysUntilNextGeneration;
            // A negative count is shown as overdue. For example, -3 gives "Overdue by 3 days" and
            // -1 gives "Overdue by 1 day".
            if (days < 0)
                return $"Overdue by {Math.Abs(days)} day{(Math.Abs(days) == 1 ? "" : "s")}";
            if (days == 0)
                return "Due today";
            if (days == 1)
                return "Tomorrow";
            return $"In {days} days ({NextGenerationDateFormatted})";
        }
    }

    public string AutoSendText => AutoSend ? "Auto-send enabled" : "Creates as draft";

    public GeneratedInvoicesViewModel(IMediator mediator, INavigationService navigationService)
    {
        _mediator = mediator;
        _navigationService = navigationService;
    }

    public void OnNavigatedTo(object? parameter)
    {
        // Any parameter that is not a Guid leaves the page showing its previous state.
        if (parameter is Guid id)
        {
            RecurringInvoiceId = id;
            // The task is discarded, so navigation returns before the data arrives, and any result
            // or failure shows up through the bound properties.
            _ = LoadDataAsync();
        }
    }

    public void OnNavigatedFrom()
    {
    }

    [RelayCommand]
    private async Task LoadDataAsync()
    {
        IsLoading = true;
        ClearError();

        try
        {
            // Load recurring invoice details
            var recurringInvoice = await _mediator.Send(new GetRecurringInvoiceByIdQuery(RecurringInvoiceId));

            // On this return the header, totals and list keep their earlier values, but the
            // finally block still clears IsLoading.
            if (recurringInvoice == null)
            {
                SetError("Recurring invoice not found.");
                return;
            }

            // Set schedule properties
            ScheduleName = recurringInvoice.Name;
            CustomerName = recurringInvoice.CustomerName;
            // Combines the frequency name with the start month and year, so the header reads
            // "<frequency> starting <Mon yyyy>".
            ScheduleDescription = $"{recurringInvoice.FrequencyDisplayName} starting {recurringInvoice.StartDate:MMM yyyy}";
            StartDateFormatted = recurringInvoice.StartDate.ToString("MMM dd, yyyy");
            AutoSend = recurringInvoice.AutoSend;
            TotalGeneratedCount = recurringInvoice.GeneratedCount;
            NextGenerationDateFormatted = recurringInvoice.NextGenerationDate.ToString("MMM dd, yyyy");
            DaysUntilNextGeneration = recurringInvoice.DaysUntilNextGeneration;
            IsActive = recurringInvoice.IsActive;
            HasEnded = recurringInvoice.HasEnded;

            // Load generated invoices
            var invoices = await _mediator.Send(new GetGeneratedInvoicesQuery(RecurringInvoiceId));

            // The list is cleared and the totals are reset before adding, so a reload replaces the
            // data instead of adding to it.
            Invoices.Clear();

            // Reset totals before calculating
            TotalAmount = 0;
            TotalPaid = 0;
            TotalOutstanding = 0;

            foreach (var inv in invoices)
            {
                // The callback lets an item's view action navigate through this view model.
                var itemViewModel = new GeneratedInvoiceItemViewModel(inv)
                {
                    OnViewRequested = ViewInvoice
                };
                Invoices.Add(itemViewModel);

                // Accumulate totals
                TotalAmount += inv.Total;
                TotalPaid += inv.AmountPaid;
                TotalOutstanding += inv.AmountDue;
            }

            // These are plain computed properties, so the view learns of their new values only
            // from these calls.
            OnPropertyChanged(nameof(HasInvoices));
            OnPropertyChanged(nameof(ShowEmptyState));
            OnPropertyChanged(nameof(FormattedTotalAmount));
            OnPropertyChanged(nameof(FormattedTotalPaid));
            OnPropertyChanged(nameof(FormattedTotalOutstanding));
            OnPropertyChanged(nameof(NextGenerationText));
            OnPropertyChanged(nameof(AutoSendText));
        }
        catch (Exception ex)
        {
            // A failure during the invoice query leaves the schedule header filled in alongside
            // the error message.
            SetError($"Failed to load data: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
            // The empty state is raised again here because IsLoading has just changed.
            OnPropertyChanged(nameof(ShowEmptyState));
        }
    }

    private void ViewInvoice(GeneratedInvoiceItemViewModel invoice)
    {
        // The "InvoiceDetail" route receives the invoice's own id, not the schedule id.
        _navigationService.NavigateTo("InvoiceDetail", invoice.InvoiceId);
    }

    [RelayCommand]
    private void GoBack()
    {
        _navigationService.NavigateTo("RecurringInvoices", null);
    }

    [RelayCommand]
    private void EditSchedule()
    {
        // The editor receives the schedule id, so it opens this same recurring invoice.
        _navigationService.NavigateTo("RecurringInvoiceEditor", RecurringInvoiceId);
    }
}
