/*
 * Fills a dashboard widget with draft invoices and upcoming scheduled recurring invoices, taken
 * from a single MediatR query. LoadAsync copies the totals into observable properties and refills
 * two observable collections in place, so bound lists stay attached to the same instances. The
 * Has* flags and ShowEmptyState are computed from those collections and from IsLoading, and
 * nothing raises their change notifications automatically. For that reason LoadAsync raises them
 * by hand, and the constructor re-raises ShowEmptyState whenever IsLoading changes. The navigation
 * commands take effect only when a navigation service is present.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Invoices.Queries.GetInvoiceWidgetData;
using RenlaRa.Desktop.Services;
using MediatR;
using RenlaRa.Desktop.ViewModels.Invoices;

namespace RenlaRa.Desktop.ViewModels.Dashboard.Widgets;

/// <summary>
/// ViewModel for the Upcoming Invoices dashboard widget.
/// Shows draft invoices awaiting action and upcoming scheduled recurring invoices.
/// </summary>
public partial class UpcomingInvoicesWidgetViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    private readonly INavigationService? _navigationService;

    [ObservableProperty]
    private bool _isExpanded = true;

    [ObservableProperty]
    private int _totalDraftCount;

    [ObservableProperty]
    private decimal _totalDraftAmount;

    public ObservableCollection<DraftInvoiceDto> DraftInvoices { get; } = [];

    public ObservableCollection<UpcomingScheduledInvoiceDto> UpcomingInvoices { get; } = [];

    public bool HasDrafts => DraftInvoices.Count > 0;

    public bool HasUpcoming => UpcomingInvoices.Count > 0;

    public bool HasAnyData => HasDrafts || HasUpcoming;

    /// <summary>
    /// True only when both lists are empty and no load is running, so the empty message stays
    /// hidden while data is being fetched.
    /// </summary>
    public bool ShowEmptyState => !HasAnyData && !IsLoading;

    public UpcomingInvoicesWidgetViewModel(IMediator mediator, INavigationService? navigationService = null)
    {
        _mediator = mediator;
        _navigationService = navigationService;

        // IsLoading is set outside this class, so its changes are relayed here to keep
        // ShowEmptyState current on both sides of a load.
        PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(IsLoading))
            {
                OnPropertyChanged(nameof(ShowEmptyState));
            }
        };
    }

    [RelayCommand]
    private void ToggleExpanded()
    {
        IsExpanded = !IsExpanded;
    }

    [RelayCommand]
    public async Task LoadAsync()
    {
        IsLoading = true;
        ClearError();

        try
        {
            var query = new GetInvoiceWidgetDataQuery();
            var result = await _mediator.Send(query);

            // Totals are taken from the result as reported and are not recalculated from the lists
            // below.
            TotalDraftCount = result.TotalDraftCount;
            TotalDraftAmount = result.TotalDraftAmount;

            // Both lists are cleared only after Send has returned, so a failed query leaves the
            // previous contents on screen.
            DraftInvoices.Clear();
            foreach (var invoice in result.DraftInvoices)
            {
                DraftInvoices.Add(invoice);
            }

            UpcomingInvoices.Clear();
            foreach (var upcoming in result.UpcomingInvoices)
            {
                UpcomingInvoices.Add(upcoming);
            }

            // Adding to the collections does not notify these computed flags, so they are raised
            // once after both lists have been filled.
            OnPropertyChanged(nameof(HasDrafts));
            OnPropertyChanged(nameof(HasUpcoming));
            OnPropertyChanged(nameof(HasAnyData));
            OnPropertyChanged(nameof(ShowEmptyState));
        }
        catch (Exception ex)
        {
            SetError($"Failed to load invoice data: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void ViewAllInvoices()
    {
        // Passing null opens the invoice list without a parameter.
        _navigationService?.NavigateTo<InvoicesViewModel>(null);
    }

    [RelayCommand]
    private void ViewInvoice(Guid invoiceId)
    {
        // These commands navigate by string key with the clicked item's id rather than by view
        // model type.
        _navigationService?.NavigateTo("InvoiceDetail", invoiceId);
    }

    [RelayCommand]
    private void ViewSchedule(Guid recurringInvoiceId)
    {
        _navigationService?.NavigateTo("RecurringInvoiceEditor", recurringInvoiceId);
    }
}
