using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Customers.DTOs;
using RenlaRa.Application.Customers.Queries.GetCustomerLookup;
using RenlaRa.Application.Invoices.Commands.DeleteInvoice;
using RenlaRa.Application.Invoices.Commands.DeletePayment;
using RenlaRa.Application.Invoices.Commands.MarkSent;
using RenlaRa.Application.Invoices.Commands.RevertToDraft;
using RenlaRa.Application.Invoices.Commands.VoidInvoice;
using RenlaRa.Application.Invoices.DTOs;
using RenlaRa.Application.Invoices.Queries.GetInvoiceActivities;
using RenlaRa.Application.Invoices.Queries.GetInvoiceById;
using RenlaRa.Application.Invoices.Queries.GetInvoicePayments;
using RenlaRa.Application.Invoices.Queries.GetInvoices;
using RenlaRa.Application.Invoices.Queries.GetInvoiceStatements;
using RenlaRa.Application.Invoices.Queries.GetInvoiceSummary;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Export;
using RenlaRa.Desktop.ViewModels.Common;
using RenlaRa.Desktop.Views.Invoices;

namespace RenlaRa.Desktop.ViewModels.Invoices;

/// <summary>
/// Invoice filter options.
/// </summary>
public enum InvoiceFilter
{
    All,
    Draft,
    Sent,
    Unpaid,
    Overdue,
    Paid
}

/// <summary>
/// Invoice sort options.
/// </summary>
public enum InvoiceSort
{
    DateNewest,
    DateOldest,
    DueDate,
    AmountHighest,
    AmountLowest,
    Customer
}

/// <summary>
/// View model for the Invoices page.
/// </summary>
public partial class InvoicesViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
{
    private readonly IMediator _mediator;
    private readonly INavigationService _navigationService;
    private readonly IInvoicePdfService _pdfService;
    private readonly IInvoiceExportService? _exportService;
    private readonly ICacheInvalidationService? _cacheInvalidationService;
    private readonly IDesktopSettingsService? _settingsService;
    private readonly IAttachmentStorageService? _attachmentStorageService;
    private bool _needsReload;

    /// <summary>
    /// Creates a new instance.
    /// </summary>
    public InvoicesViewModel(
        IMediator mediator,
        INavigationService navigationService,
        IInvoicePdfService pdfService,
        IInvoiceExportService? exportService = null,
        ICacheInvalidationService? cacheInvalidationService = null,
        IDesktopSettingsService? settingsService = null,
        IAttachmentStorageService? attachmentStorageService = null)
    {
        _mediator = mediator;
        _navigationService = navigationService;
        _pdfService = pdfService;
        _exportService = exportService;
        _cacheInvalidationService = cacheInvalidationService;
        _settingsService = settingsService;
        _attachmentStorageService = attachmentStorageService;

        if (_cacheInvalidationService != null)
        {
            _cacheInvalidationService.CacheInvalidated += OnCacheInvalidated;
        }

        InitializeInvoiceFilters();
    }

    /// <summary>
    /// Receives the in-memory list of invoices currently shown (after filter)
    /// so export can write the same set the user is looking at without re-querying.
    /// </summary>
    private List<InvoiceListItemDto> GetDisplayedInvoices()
    {
        // _allInvoices is the raw query result; ApplyFilterAndSort splits it into
        // the visible collection. For export we want exactly the visible collection.
        IEnumerable<InvoiceListItemDto> displayed = _allInvoices;

        // This must use the same Unpaid rule as ApplyFilterAndSort and ApplyClientSideFilter, or
        // exports will differ from the visible list. Sorting is not applied here, so the export
        // order is the query order.
        if (Filter == InvoiceFilter.Unpaid)
        {
            displayed = displayed.Where(i =>
                i.Status == Domain.Invoicing.InvoiceStatus.Sent ||
                i.Status == Domain.Invoicing.InvoiceStatus.Overdue ||
                i.Status == Domain.Invoicing.InvoiceStatus.PartiallyPaid);
        }

        return displayed.ToList();
    }

    [RelayCommand]
    private async Task ExportInvoicesAsync()
    {
        if (_exportService is null) return;

        var displayed = GetDisplayedInvoices();
        if (displayed.Count == 0)
        {
            SetError("No invoices to export.");
            return;
        }

        try
        {
            await _exportService.ExportInvoicesAsync(displayed);
        }
        catch (Exception ex)
        {
            SetError($"Export failed: {ex.Message}");
        }
    }

    [RelayCommand]
    private async Task ExportPaymentsAsync()
    {
        if (_exportService is null) return;

        // Payments are loaded by their own VM — the Payments tab keeps them in
        // `PaymentsViewModel.Payments`. Export what's there.
        var payments = PaymentsViewModel?.Payments.ToList();
        // Payments exist only after the Payments tab has been opened once, because its view model
        // is created on the first switch.
        if (payments is null || payments.Count == 0)
        {
            SetError("No payments to export. Open the Payments tab and apply a filter first.");
            return;
        }

        try
        {
            await _exportService.ExportPaymentsAsync(payments);
        }
        catch (Exception ex)
        {
            SetError($"Export failed: {ex.Message}");
        }
    }

    [RelayCommand]
    private async Task ExportStatementXlsxAsync()
    {
        if (_exportService is null) return;

        try
        {
            var query = BuildStatementQuery();
            var report = await _mediator.Send(query);
            report = ApplyClientSideFilter(report);
            if (report.Rows.Count == 0)
            {
                SetError("No invoices match the current filter.");
                return;
            }
            await _exportService.ExportStatementXlsxAsync(report);
        }
        catch (Exception ex)
        {
            SetError($"Export failed: {ex.Message}");
        }
    }

    /// <summary>Customer statement PDF is enabled only when the visible set is a
    /// non-empty single-customer slice.</summary>
    public bool CanExportCustomerPdf
    {
        get
        {
            var displayed = GetDisplayedInvoices();
            if (displayed.Count == 0) return false;
            // The check uses CustomerId on the visible list. The export itself checks again on the
            // statement report's customer name.
            var distinct = displayed.Select(i => i.CustomerId).Distinct().Count();
            return distinct == 1;
        }
    }

    [RelayCommand(CanExecute = nameof(CanExportCustomerPdf))]
    private async Task ExportCustomerStatementPdfAsync()
    {
        if (_exportService is null) return;

        try
        {
            var query = BuildStatementQuery();
            var report = await _mediator.Send(query);
            report = ApplyClientSideFilter(report);
            if (report.Rows.Count == 0)
            {
                SetError("No invoices match the current filter.");
                return;
            }
            // The query result can differ from the visible list, so a single customer is checked
            // on the report itself.
            if (string.IsNullOrWhiteSpace(report.CustomerName))
            {
                SetError("Customer statement PDF requires a single-customer filter.");
                return;
            }
            await _exportService.ExportStatementPdfAsync(report);
        }
        catch (Exception ex)
        {
            SetError($"Export failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Applies the page's current <see cref="InvoiceFilter"/> to the report's
    /// rows and re-derives the summary so the export matches what's on screen.
    /// </summary>
    private InvoiceStatementReportDto ApplyClientSideFilter(InvoiceStatementReportDto report)
    {
        // Only Unpaid needs filtering here. Draft, Sent and Paid are sent as a status, and Overdue
        // is sent as a flag, in BuildStatementQuery.
        if (Filter != InvoiceFilter.Unpaid) return report;

        var rows = report.Rows
            .Where(r => r.Status == Domain.Invoicing.InvoiceStatus.Sent ||
                        r.Status == Domain.Invoicing.InvoiceStatus.Overdue ||
                        r.Status == Domain.Invoicing.InvoiceStatus.PartiallyPaid)
            .ToList();

        // Recompute the customer name when there is only one customer in the
        // filtered set (otherwise null).
        var distinctCustomers = rows.Select(r => r.CustomerName).Distinct().ToList();
        // With no rows, or with rows from several customers, the name becomes null. The customer
        // PDF export checks for this and refuses.
        var customerName = distinctCustomers.Count == 1 ? distinctCustomers[0] : null;

        // The totals are summed again from the kept rows, so they match the filtered set and not
        // the server's wider result.
        return report with
        {
            CustomerName = customerName,
            Rows = rows,
            TotalInvoiced = rows.Sum(r => r.Total),
            TotalPaid = rows.Sum(r => r.AmountPaid),
            TotalOutstanding = rows.Sum(r => r.Balance)
        };
    }

    /// <summary>
    /// Builds a statement query that mirrors the current Invoices page filters:
    /// customer + status (mapped from <see cref="Filter"/>) + date range + search.
    /// <see cref="InvoiceFilter.Unpaid"/> can't be expressed as a single status and
    /// is filtered client-side; <see cref="InvoiceFilter.Overdue"/> is passed as a flag.
    /// </summary>
    private GetInvoiceStatementsQuery BuildStatementQuery()
    {
        // This mapping must match the one in LoadInvoicesAsync so the statement covers the same
        // invoices as the list.
        Domain.Invoicing.InvoiceStatus? status = Filter switch
        {
            InvoiceFilter.Draft => Domain.Invoicing.InvoiceStatus.Draft,
            InvoiceFilter.Sent => Domain.Invoicing.InvoiceStatus.Sent,
            InvoiceFilter.Paid => Domain.Invoicing.InvoiceStatus.Paid,
            _ => null
        };

        var customerId = SelectedCustomerFilter?.Id;
        // Guid.Empty is the "All Customers" entry added in LoadInvoicesAsync, so it is treated as
        // no customer filter.
        var customerFilter = customerId.HasValue && customerId.Value != Guid.Empty
            ? customerId.Value
            : (Guid?)null;

        // Dates apply only while the range picker is shown (All or Paid). Otherwise stale dates
        // from an earlier preset would narrow Unpaid or Overdue.
        var startDate = ShowDateRangeFilter ? FilterStartDate : null;
        var endDate = ShowDateRangeFilter ? FilterEndDate : null;
        var isOverdueOnly = Filter == InvoiceFilter.Overdue;
        var search = string.IsNullOrWhiteSpace(SearchText) ? null : SearchText;

        return new GetInvoiceStatementsQuery(
            customerFilter,
            status,
            startDate,
            endDate,
            search,
            isOverdueOnly);
    }

    /// <summary>
    /// Schedule a debounced reload — waits 600ms after the last change before reloading.
    /// Prevents excessive database queries when combo box IDs change as items are loaded.
    /// Skipped during filter initialization since LoadInvoicesAsync handles that.
    /// </summary>
    private void DebouncedReload()
    {
        // While filters are initializing, setting the default date range would otherwise schedule
        // a reload that duplicates the load made on navigation.
        if (_isFilterInitializing) return; // Don't trigger reload during initialization

        // Each change cancels the pending delay, so a burst of changes within 600 ms gives only
        // one reload, 600 ms after the last change.
        _filterDebounceCts?.Cancel();
        _filterDebounceCts = new CancellationTokenSource();
        var token = _filterDebounceCts.Token;

        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(600, token);
                // A cancel that lands after the delay has finished does not throw, so the token is
                // checked again before reloading.
                if (!token.IsCancellationRequested)
                {
                    // The reload runs on the UI thread because it updates bound collections and
                    // properties; Task.Run alone would run it on a pool thread.
                    await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() => LoadInvoicesAsync());
                }
            }
            catch (TaskCanceledException) { }
        });
    }

    /// <summary>
    /// Initialize date range presets and set default filter from settings.
    /// </summary>
    private void InitializeInvoiceFilters()
    {
        // Build grouped date range presets (Past / Future / All)
        foreach (var item in DateRangePresetExtensions.BuildGroupedPresets())
        {
            DateRangePresets.Add(item);
        }

        // Set default filter from settings
        var defaultPreset = (DateRangePreset)(int)(_settingsService?.DefaultDateRangePreset ?? DateRangePreset.AllTime);
        // The saved preset is cast through int, so a stored value with no matching item falls back
        // to AllTime. If AllTime is missing too, the selection is null and the fallback in the
        // change handler applies.
        var defaultItem = DateRangePresets.FirstOrDefault(d => d.Preset == defaultPreset)
                       ?? DateRangePresets.FirstOrDefault(d => d.Preset == DateRangePreset.AllTime);
        SelectedDateRange = defaultItem;

        // This is the only place the flag is cleared after construction. Every preset or date
        // change made earlier in the constructor has already skipped both reload and saving.
        _isFilterInitializing = false;
    }

    /// <summary>
    /// Respond to cache invalidation events — apply changes only when user returns to page.
    /// </summary>
    private void OnCacheInvalidated(object? sender, CacheInvalidatedEventArgs e)
    {
        // Mark as needing reload - actual reload happens when user returns to this page
        if (e.CacheType is CacheType.All)
        {
            _needsReload = true;
        }
    }

    /// <summary>
    /// A dirty mark is cleared here, but the load below always runs either way.
    /// </summary>
    public void OnNavigatedTo(object? parameter)
    {
        // Respond to changes made while on another page
        if (_needsReload)
        {
            _needsReload = false;
            _cacheInvalidationService?.ClearDirty(CacheType.All);
        }

        // Always load on navigation
        LoadInvoicesAsync();
    }

    public void OnNavigatedFrom()
    {
    }

    // ICacheableViewModel implementation
    public bool ShouldCache => IsDeleteDialogOpen || IsMarkSentDialogOpen || IsVoidDialogOpen;

    /// <summary>
    /// A cached page reloads only if something was invalidated while away. The dialog and setting
    /// flags are raised again so the restored view rebinds to them.
    /// </summary>
    public void OnRestoredFromCache()
    {
        // Respond to changes made while on another page
        if (_needsReload)
        {
            _needsReload = false;
            LoadInvoicesAsync();
        }
        OnPropertyChanged(nameof(IsSendingPaused));
        OnPropertyChanged(nameof(IsDeleteDialogOpen));
        OnPropertyChanged(nameof(IsMarkSentDialogOpen));
        OnPropertyChanged(nameof(IsVoidDialogOpen));
    }

    /// <summary>
    /// Collection of invoice items.
    /// </summary>
    public ObservableCollection<InvoiceItemViewModel> Invoices { get; } = [];

    /// <summary>
    /// Selected invoice for detail panel.
    /// </summary>
    [ObservableProperty]
    private InvoiceItemViewModel? _selectedInvoice;

    partial void OnSelectedInvoiceChanged(InvoiceItemViewModel? oldValue, InvoiceItemViewModel? newValue)
    {
        // IsSelected is kept on the items so that only the current selection is marked.
        if (oldValue is not null)
        {
            oldValue.IsSelected = false;
        }

        if (newValue is not null)
        {
            newValue.IsSelected = true;
            IsDetailPanelVisible = true;
            // Both loads run without being awaited, and both handle their own errors.
            _ = LoadEmailedStatusAsync(newValue);
            _ = LoadPaymentsForSelectedAsync();
        }
        else
        {
            IsDetailPanelVisible = false;
            SelectedInvoicePayments.Clear();
            HasSelectedInvoicePayments = false;
        }

        // These properties derive from SelectedInvoice and have no notification of their own.
        OnPropertyChanged(nameof(CanEmailSelectedInvoice));
        OnPropertyChanged(nameof(CanRevertSelectedToDraft));
        OnPropertyChanged(nameof(CanRecordPaymentForSelected));
    }

    /// <summary>
    /// Current filter.
    /// </summary>
    [ObservableProperty]
    private InvoiceFilter _filter = InvoiceFilter.All;

    partial void OnFilterChanged(InvoiceFilter value)
    {
        // Switching the filter can hide or show the date range, which changes the query, so the
        // flag is raised before the reload.
        OnPropertyChanged(nameof(ShowDateRangeFilter));
        DebouncedReload();
    }

    /// <summary>
    /// Current sort.
    /// </summary>
    [ObservableProperty]
    private InvoiceSort _sort = InvoiceSort.DateNewest;

    /// <summary>
    /// A sort change only reorders loaded data, unlike filter, search, date and customer changes,
    /// which reload after the debounce.
    /// </summary>
    partial void OnSortChanged(InvoiceSort value) => ApplyFilterAndSort();

    /// <summary>
    /// Search text.
    /// </summary>
    [ObservableProperty]
    private string _searchText = string.Empty;
    partial void OnSearchTextChanged(string value) => DebouncedReload();

    /// <summary>
    /// Whether to show the custom date range picker.
    /// </summary>
    public bool ShowCustomDateRange => SelectedDateRange?.Preset == DateRangePreset.Custom;

    // Date range filter
    public ObservableCollection<DateRangePresetItem> DateRangePresets { get; } = [];

    [ObservableProperty]
    private DateRangePresetItem? _selectedDateRange;

    partial void OnSelectedDateRangeChanged(DateRangePresetItem? value)
    {
        // Guard against separator selection (shouldn't happen since separators are disabled, but safety net)
        if (value is null || value.IsSeparator)
        {
            // Re-select a valid item
            var fallback = DateRangePresets.FirstOrDefault(d => !d.IsSeparator && d.Preset == DateRangePreset.Last60Days);
            if (fallback is not null) SelectedDateRange = fallback;
            return;
        }

        OnPropertyChanged(nameof(ShowCustomDateRange));
        // For Custom, the dates are left as they are so the user can set them in the picker.
        if (value.Preset != DateRangePreset.Custom)
        {
            var (startDate, endDate) = value.Preset.GetNullableDateRange();
            FilterStartDate = startDate;
            FilterEndDate = endDate;
        }

        // Persist the selection as the new default for next time
        if (_settingsService != null && !_isFilterInitializing)
        {
            _settingsService.DefaultDateRangePreset = value.Preset;
            _settingsService.SaveAsync();
        }
    }

    [ObservableProperty]
    private DateTime? _filterStartDate;

    partial void OnFilterStartDateChanged(DateTime? value) => DebouncedReload();

    [ObservableProperty]
    private DateTime? _filterEndDate;

    partial void OnFilterEndDateChanged(DateTime? value) => DebouncedReload();

    /// <summary>
    /// Whether to show the date range filter (only for All/Paid).
    /// </summary>
    public bool ShowDateRangeFilter => Filter is InvoiceFilter.All or InvoiceFilter.Paid;

    // Customer filter
    public ObservableCollection<CustomerLookupDto> CustomerFilters { get; } = [];

    [ObservableProperty]
    private CustomerLookupDto? _selectedCustomerFilter;

    partial void OnSelectedCustomerFilterChanged(CustomerLookupDto? value)
    {
        DebouncedReload();
        OnPropertyChanged(nameof(CanExportCustomerPdf));
        ExportCustomerStatementPdfCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Whether delete confirmation dialog is open.
    /// </summary>
    [ObservableProperty]
    private bool _isDeleteDialogOpen;

    /// <summary>
    /// Invoice being deleted.
    /// </summary>
    [ObservableProperty]
    private InvoiceItemViewModel? _invoiceBeingDeleted;

    /// <summary>
    /// Whether mark sent confirmation dialog is open.
    /// </summary>
    [ObservableProperty]
    private bool _isMarkSentDialogOpen;

    /// <summary>
    /// Invoice being marked as sent.
    /// </summary>
    [ObservableProperty]
    private InvoiceItemViewModel? _invoiceBeingMarkedSent;

    /// <summary>
    /// Whether void confirmation dialog is open.
    /// </summary>
    [ObservableProperty]
    private bool _isVoidDialogOpen;

    /// <summary>
    /// Invoice being voided.
    /// </summary>
    [ObservableProperty]
    private InvoiceItemViewModel? _invoiceBeingVoided;

    /// <summary>
    /// Void reason input.
    /// </summary>
    [ObservableProperty]
    private string _voidReason = string.Empty;

    /// <summary>
    /// Whether the detail panel is visible (docked view).
    /// </summary>
    [ObservableProperty]
    private bool _isDetailPanelVisible;

    /// <summary>
    /// Filter options.
    /// </summary>
    public static IReadOnlyList<string> FilterOptions { get; } =
    [
        "All",
        "Draft",
        "Sent",
        "Unpaid",
        "Overdue",
        "Paid"
    ];

    /// <summary>
    /// Sort options.
    /// </summary>
    public static IReadOnlyList<string> SortOptions { get; } =
    [
        "Date (Newest)",
        "Date (Oldest)",
        "Due Date",
        "Amount (Highest)",
        "Amount (Lowest)",
        "Customer"
    ];

    /// <summary>
    /// Tab index: 0 = Invoices, 1 = Payments.
    /// </summary>
    [ObservableProperty]
    private int _selectedTabIndex;

    /// <summary>
    /// Payments sub-ViewModel.
    /// </summary>
    [ObservableProperty]
    private InvoicePaymentsViewModel? _paymentsViewModel;

    /// <summary>
    /// Payment records for the currently selected invoice.
    /// </summary>
    public ObservableCollection<InvoicePaymentDto> SelectedInvoicePayments { get; } = [];

    /// <summary>
    /// Whether the selected invoice has any payment records.
    /// </summary>
    [ObservableProperty]
    private bool _hasSelectedInvoicePayments;

    /// <summary>
    /// Total invoices count.
    /// </summary>
    [ObservableProperty]
    private int _totalInvoices;

    /// <summary>
    /// Draft count.
    /// </summary>
    [ObservableProperty]
    private int _draftCount;

    /// <summary>
    /// Unpaid count (sent + overdue).
    /// </summary>
    [ObservableProperty]
    private int _unpaidCount;

    /// <summary>
    /// Overdue count.
    /// </summary>
    [ObservableProperty]
    private int _overdueCount;

    /// <summary>
    /// Total unpaid amount.
    /// </summary>
    [ObservableProperty]
    private decimal _totalUnpaidAmount;
    partial void OnTotalUnpaidAmountChanged(decimal value) => OnPropertyChanged(nameof(FormattedUnpaidAmount));

    /// <summary>
    /// Total overdue amount.
    /// </summary>
    [ObservableProperty]
    private decimal _totalOverdueAmount;
    partial void OnTotalOverdueAmountChanged(decimal value) => OnPropertyChanged(nameof(FormattedOverdueAmount));

    /// <summary>
    /// Has invoices.
    /// </summary>
    public bool HasInvoices => Invoices.Count > 0;

    /// <summary>
    /// Is showing empty state.
    /// </summary>
    public bool ShowEmptyState => !HasInvoices && !IsLoading && !HasError;

    /// <summary>
    /// Formatted unpaid amount.
    /// </summary>
    public string FormattedUnpaidAmount => TotalUnpaidAmount.ToString("C");

    /// <summary>
    /// Formatted overdue amount.
    /// </summary>
    public string FormattedOverdueAmount => TotalOverdueAmount.ToString("C");

    /// <summary>
    /// Whether automatic invoice sending is paused in settings.
    /// </summary>
    public bool IsSendingPaused => _settingsService != null && !_settingsService.AutomaticInvoiceSendingEnabled;

    /// <summary>
    /// Whether an invoice is being printed.
    /// </summary>
    [ObservableProperty]
    private bool _isPrinting;

    /// <summary>
    /// All invoices loaded from the database (before filter/sort).
    /// </summary>
    private List<InvoiceListItemDto> _allInvoices = [];

    /// <summary>
    /// Whether filter values have been initialized. Prevents premature filter change detection.
    /// </summary>
    private bool _isFilterInitializing = true;

    /// <summary>
    /// Debounce CTS for filter changes - prevents excessive database queries.
    /// </summary>
    private CancellationTokenSource? _filterDebounceCts;

    /// <summary>
    /// Load invoices from the service.
    /// </summary>
    [RelayCommand]
    public async Task LoadInvoicesAsync()
    {
        IsLoading = true;
        ClearError();

        try
        {
            // Load customer filters first
            if (CustomerFilters.Count == 0)
            {
                var customersQuery = new GetCustomerLookupQuery(ActiveOnly: false);
                var customers = await _mediator.Send(customersQuery);
                CustomerFilters.Clear();
                // The Guid.Empty "All Customers" entry goes first; both query builders read
                // Guid.Empty as no filter.
                CustomerFilters.Add(new CustomerLookupDto { Id = Guid.Empty, Name = "All Customers" });
                foreach (var customer in customers)
                {
                    CustomerFilters.Add(customer);
                }
            }

            Domain.Invoicing.InvoiceStatus? statusFilter = Filter switch
            {
                // Only server-side filter for statuses that map directly to a single value
                InvoiceFilter.Draft => Domain.Invoicing.InvoiceStatus.Draft,
                InvoiceFilter.Sent => Domain.Invoicing.InvoiceStatus.Sent,
                InvoiceFilter.Paid => Domain.Invoicing.InvoiceStatus.Paid,
                _ => null // Unpaid and Overdue filtered client-side
            };

            // Get selected customer ID
            var customerId = SelectedCustomerFilter?.Id;
            // Same Guid.Empty rule as in BuildStatementQuery.
            var customerFilter = customerId.HasValue && customerId.Value != Guid.Empty ? customerId.Value : (Guid?)null;

            // Get date range filter
            var startDate = ShowDateRangeFilter ? FilterStartDate : null;
            var endDate = ShowDateRangeFilter ? FilterEndDate : null;

            var query = new GetInvoicesQuery(
                customerFilter,
                statusFilter,
                startDate,
                endDate,
                SearchTerm: string.IsNullOrWhiteSpace(SearchText) ? null : SearchText,
                IncludeOverdueOnly: Filter == InvoiceFilter.Overdue);

            var result = await _mediator.Send(query);
            _allInvoices = result.ToList();

            // Load summary
            var summaryQuery = new GetInvoiceSummaryQuery();
            // The summary query takes no filters, so these counts cover all invoices whatever the
            // current filter.
            var summary = await _mediator.Send(summaryQuery);

            TotalInvoices = summary.TotalInvoices;
            DraftCount = summary.DraftCount;
            // The unpaid count is sent plus overdue. The client-side Unpaid filter also includes
            // PartiallyPaid, so the count can differ from the number of rows shown.
            UnpaidCount = summary.SentCount + summary.OverdueCount;
            OverdueCount = summary.OverdueCount;
            TotalUnpaidAmount = summary.TotalUnpaidAmount;
            TotalOverdueAmount = summary.TotalOverdueAmount;

            // _allInvoices is replaced before this call. Sorting alone then reuses the loaded data
            // without a new query.
            ApplyFilterAndSort();
            // The customer-PDF availability depends on the newly loaded list, so it is raised
            // again after every load.
            OnPropertyChanged(nameof(CanExportCustomerPdf));
            ExportCustomerStatementPdfCommand.NotifyCanExecuteChanged();
        }
        catch (Exception ex)
        {
            SetError($"Failed to load invoices: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Apply filter and sort to the displayed invoices.
    /// </summary>
    private void ApplyFilterAndSort()
    {
        IEnumerable<InvoiceListItemDto> filteredInvoices = _allInvoices;

        // Apply Unpaid filter client-side
        if (Filter == InvoiceFilter.Unpaid)
        {
            filteredInvoices = filteredInvoices.Where(i =>
                i.Status == Domain.Invoicing.InvoiceStatus.Sent ||
                i.Status == Domain.Invoicing.InvoiceStatus.Overdue ||
                i.Status == Domain.Invoicing.InvoiceStatus.PartiallyPaid);
        }

        // Apply sort
        filteredInvoices = Sort switch
        {
            InvoiceSort.DateOldest => filteredInvoices.OrderBy(i => i.IssueDate),
            InvoiceSort.DueDate => filteredInvoices.OrderBy(i => i.DueDate),
            InvoiceSort.AmountHighest => filteredInvoices.OrderByDescending(i => i.Total),
            InvoiceSort.AmountLowest => filteredInvoices.OrderBy(i => i.Total),
            InvoiceSort.Customer => filteredInvoices.OrderBy(i => i.CustomerName),
            _ => filteredInvoices.OrderByDescending(i => i.IssueDate)
        };

        // Every reload builds new item view models. An earlier SelectedInvoice then refers to an
        // object that is no longer in the list, so callers look it up again by Id.
        Invoices.Clear();
        foreach (var invoice in filteredInvoices)
        {
            var itemVm = CreateItemViewModel(invoice);
            Invoices.Add(itemVm);
        }

        OnPropertyChanged(nameof(HasInvoices));
        OnPropertyChanged(nameof(ShowEmptyState));
    }

    /// <summary>
    /// Create an item view model.
    /// </summary>
    private InvoiceItemViewModel CreateItemViewModel(InvoiceListItemDto dto)
    {
        return new InvoiceItemViewModel(dto)
        {
            OnSelected = SelectInvoice,
            OnEditRequested = EditInvoice,
            OnDeleteRequested = ConfirmDeleteInvoice,
            OnViewRequested = ViewInvoice,
            OnMarkSentRequested = ConfirmMarkSent,
            OnRecordPaymentRequested = OpenRecordPayment,
            OnVoidRequested = ConfirmVoidInvoice,
            OnPrintRequested = PrintInvoice,
            OnCreateRecurringRequested = CreateRecurringFromInvoice,
        };
    }

    /// <summary>
    /// Select an invoice for detail view.
    /// </summary>
    private void SelectInvoice(InvoiceItemViewModel invoice)
    {
        SelectedInvoice = invoice;
    }

    /// <summary>
    /// Load whether the selected invoice has been emailed (check activity log).
    /// </summary>
    private async Task LoadEmailedStatusAsync(InvoiceItemViewModel invoice)
    {
        try
        {
            var activities = await _mediator.Send(new GetInvoiceActivitiesQuery(invoice.Id));
            // An email counts only when a Sent activity's description contains "sent to", ignoring
            // case. Other Sent activities, such as marking as sent, are not treated as emails.
            var emailActivity = activities
                .Where(a => a.ActivityType == Domain.Invoicing.InvoiceActivityType.Sent &&
                            a.Description.Contains("sent to", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(a => a.OccurredAt)
                .FirstOrDefault();

            invoice.HasBeenEmailed = emailActivity != null;
            invoice.EmailedDate = emailActivity?.OccurredAt;
        }
        catch { /* Silently fail — non-critical metadata */ }
    }

    private async Task LoadPaymentsForSelectedAsync()
    {
        SelectedInvoicePayments.Clear();
        HasSelectedInvoicePayments = false;
        var selected = SelectedInvoice;
        if (selected is null) return;

        try
        {
            var payments = await _mediator.Send(new GetInvoicePaymentsQuery(selected.Id));

            // Bail if the user navigated away while the query was in flight.
            if (SelectedInvoice?.Id != selected.Id) return;

            foreach (var p in payments) SelectedInvoicePayments.Add(p);
            HasSelectedInvoicePayments = SelectedInvoicePayments.Count > 0;
        }
        catch { /* Non-critical; leave the section empty on failure */ }
    }

    /// <summary>
    /// Inline edit/delete from the Payments Received section in the detail panel.
    /// </summary>
    [RelayCommand]
    private async Task EditPaymentFromDetailAsync(InvoicePaymentDto payment)
    {
        if (SelectedInvoice is null) return;
        await OpenEditPaymentDialogAsync(SelectedInvoice.Id, payment);
    }

    /// <summary>
    /// Close the detail panel.
    /// </summary>
    [RelayCommand]
    private void CloseDetailPanel()
    {
        SelectedInvoice = null;
    }

    /// <summary>
    /// Create a new invoice (navigate to CreateInvoice page).
    /// </summary>
    [RelayCommand]
    private void CreateInvoice()
    {
        _navigationService.NavigateTo("CreateInvoice");
    }

    [RelayCommand]
    private void NavigateToRecurringInvoices()
    {
        _navigationService.NavigateTo("RecurringInvoices");
    }

    [RelayCommand]
    private void NavigateToARAgingReport()
    {
        _navigationService.NavigateTo("ARAgingReport");
    }

    /// <summary>
    /// Navigate to create-recurring page with invoice data pre-filled.
    /// </summary>
    private async void CreateRecurringFromInvoice(InvoiceItemViewModel invoice)
    {
        try
        {
            var query = new GetInvoiceByIdQuery(invoice.Id);
            var fullInvoice = await _mediator.Send(query);
            if (fullInvoice is null) return;

            _navigationService.NavigateTo("CreateRecurringInvoice", parameter: fullInvoice);
        }
        catch (Exception)
        {
            // Silently fail — button was already clicked
        }
    }

    /// <summary>
    /// Navigate to invoice editor.
    /// </summary>
    private void EditInvoice(InvoiceItemViewModel invoice)
    {
        _navigationService.NavigateTo("InvoiceEditor", invoice.Id);
    }

    /// <summary>
    /// Edit the currently selected invoice (keyboard shortcut).
    /// </summary>
    [RelayCommand]
    private void EditSelectedInvoice()
    {
        if (SelectedInvoice is not null)
        {
            EditInvoice(SelectedInvoice);
        }
    }

    /// <summary>
    /// View invoice (opens the editor).
    /// </summary>
    private void ViewInvoice(InvoiceItemViewModel invoice)
    {
        // Edit mode serves as view mode
        EditInvoice(invoice);
    }

    /// <summary>
    /// Show delete confirmation.
    /// </summary>
    private void ConfirmDeleteInvoice(InvoiceItemViewModel invoice)
    {
        InvoiceBeingDeleted = invoice;
        IsDeleteDialogOpen = true;
    }

    /// <summary>
    /// Delete the currently selected invoice (keyboard shortcut).
    /// </summary>
    [RelayCommand]
    private void DeleteSelectedInvoice()
    {
        if (SelectedInvoice is not null)
        {
            ConfirmDeleteInvoice(SelectedInvoice);
        }
    }

    /// <summary>
    /// Confirm invoice deletion.
    /// </summary>
    [RelayCommand]
    private async Task ConfirmDeleteAsync()
    {
        if (InvoiceBeingDeleted is null) return;

        IsLoading = true;
        try
        {
            var command = new DeleteInvoiceCommand(InvoiceBeingDeleted.Id);
            await _mediator.Send(command);

            // Invalidate dashboard and other caches
            _cacheInvalidationService?.InvalidateAll("InvoiceDeleted");

            // Close the detail panel if it shows the deleted invoice
            if (SelectedInvoice?.Id == InvoiceBeingDeleted.Id)
            {
                CloseDetailPanel();
            }

            await LoadInvoicesAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to delete invoice: {ex.Message}");
        }
        finally
        {
            // The dialog is closed and its target cleared whether the delete succeeded or failed.
            CancelDelete();
            IsLoading = false;
        }
    }

    /// <summary>
    /// Cancel invoice deletion.
    /// </summary>
    [RelayCommand]
    private void CancelDelete()
    {
        IsDeleteDialogOpen = false;
        InvoiceBeingDeleted = null;
    }

    /// <summary>
    /// Show mark sent confirmation.
    /// </summary>
    private void ConfirmMarkSent(InvoiceItemViewModel invoice)
    {
        InvoiceBeingMarkedSent = invoice;
        IsMarkSentDialogOpen = true;
    }

    /// <summary>
    /// Confirm mark as sent.
    /// </summary>
    [RelayCommand]
    private async Task ConfirmMarkSentAsync()
    {
        if (InvoiceBeingMarkedSent is null) return;

        IsLoading = true;
        try
        {
            var command = new MarkInvoiceSentCommand(InvoiceBeingMarkedSent.Id);
            await _mediator.Send(command);
            // Invalidate payment-related caches too - invoice sending affects receivables
            _cacheInvalidationService?.InvalidateAll("InvoiceChanged");
            await LoadInvoicesAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to mark invoice as sent: {ex.Message}");
        }
        finally
        {
            CancelMarkSent();
            IsLoading = false;
        }
    }

    /// <summary>
    /// Cancel mark as sent.
    /// </summary>
    [RelayCommand]
    private void CancelMarkSent()
    {
        IsMarkSentDialogOpen = false;
        InvoiceBeingMarkedSent = null;
    }

    /// <summary>
    /// Show void confirmation.
    /// </summary>
    private void ConfirmVoidInvoice(InvoiceItemViewModel invoice)
    {
        InvoiceBeingVoided = invoice;
        VoidReason = string.Empty;
        IsVoidDialogOpen = true;
    }

    /// <summary>
    /// Confirm void invoice.
    /// </summary>
    [RelayCommand]
    private async Task ConfirmVoidAsync()
    {
        if (InvoiceBeingVoided is null) return;

        IsLoading = true;
        try
        {
            // A blank reason is sent as null, and any other reason is trimmed.
            var reason = string.IsNullOrWhiteSpace(VoidReason) ? null : VoidReason.Trim();
            var command = new VoidInvoiceCommand(InvoiceBeingVoided.Id, reason);
            await _mediator.Send(command);

            // Invalidate payment-related caches too - voiding affects revenue totals
            _cacheInvalidationService?.InvalidateAll("InvoiceChanged");

            // Close the detail panel if it shows the voided invoice
            if (SelectedInvoice?.Id == InvoiceBeingVoided.Id)
            {
                CloseDetailPanel();
            }

            await LoadInvoicesAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to void invoice: {ex.Message}");
        }
        finally
        {
            CancelVoid();
            IsLoading = false;
        }
    }

    /// <summary>
    /// Cancel void invoice.
    /// </summary>
    [RelayCommand]
    private void CancelVoid()
    {
        IsVoidDialogOpen = false;
        InvoiceBeingVoided = null;
        VoidReason = string.Empty;
    }

    /// <summary>
    /// Whether the currently selected invoice can accept a payment.
    /// </summary>
    public bool CanRecordPaymentForSelected => SelectedInvoice?.CanAcceptPayment == true;

    /// <summary>
    /// Open the record payment dialog for an item's invoice.
    /// </summary>
    private void OpenRecordPayment(InvoiceItemViewModel invoice)
    {
        _ = OpenRecordPaymentDialogAsync(invoice.Id);
    }

    /// <summary>
    /// Record payment for the selected invoice (keyboard shortcut).
    /// </summary>
    [RelayCommand]
    private void RecordPaymentForSelected()
    {
        if (SelectedInvoice?.CanAcceptPayment == true)
        {
            _ = OpenRecordPaymentDialogAsync(SelectedInvoice.Id);
        }
    }

    /// <summary>
    /// Open the record payment dialog as a centered modal window.
    /// </summary>
    private async Task OpenRecordPaymentDialogAsync(Guid invoiceId)
    {
        try
        {
            var query = new GetInvoiceByIdQuery(invoiceId);
            var invoice = await _mediator.Send(query);
            if (invoice is null) return;

            var vm = new RecordPaymentDialogViewModel(_mediator, _attachmentStorageService);
            vm.OnPaymentRecorded = async () =>
            {
                _cacheInvalidationService?.InvalidateAll("InvoicePaymentRecorded");
                await LoadInvoicesAsync();

                // After the reload, the invoice is looked up again by Id. It may be missing if the
                // payment moved it out of the current filter.
                var updated = Invoices.FirstOrDefault(i => i.Id == invoiceId);
                if (updated is not null)
                    SelectInvoice(updated);

                // Refresh payments tab if it exists
                if (PaymentsViewModel is not null)
                    await PaymentsViewModel.LoadPaymentsAsync();
            };

            await vm.InitializeAsync(invoice);

            var window = new RecordPaymentWindow { DataContext = vm };
            vm.OnClose = () => window.Close();

            // With a main window the dialog is modal and awaited; without one it opens as a plain
            // window and this method returns at once.
            var owner = (Avalonia.Application.Current?.ApplicationLifetime
                as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow;
            if (owner is not null)
                await window.ShowDialog(owner);
            else
                window.Show();
        }
        catch (Exception ex)
        {
            SetError($"Failed to open payment dialog: {ex.Message}");
        }
    }

    /// <summary>
    /// Open the receive payment dialog as a centered modal window (no invoice context).
    /// </summary>
    [RelayCommand]
    private async Task OpenReceivePaymentAsync()
    {
        try
        {
            var vm = new ReceivePaymentDialogViewModel(_mediator, _attachmentStorageService);
            vm.OnPaymentRecorded = async () =>
            {
                _cacheInvalidationService?.InvalidateAll("ReceivePaymentRecorded");
                await LoadInvoicesAsync();

                if (PaymentsViewModel is not null)
                    await PaymentsViewModel.LoadPaymentsAsync();
            };

            await vm.InitializeAsync();

            var window = new ReceivePaymentWindow { DataContext = vm };
            vm.OnClose = () => window.Close();

            var owner = (Avalonia.Application.Current?.ApplicationLifetime
                as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow;
            if (owner is not null)
                await window.ShowDialog(owner);
            else
                window.Show();
        }
        catch (Exception ex)
        {
            SetError($"Failed to open receive payment dialog: {ex.Message}");
        }
    }

    /// <summary>
    /// Open the receive payment dialog in edit mode.
    /// </summary>
    public async Task OpenEditPaymentDialogAsync(Guid invoiceId, InvoicePaymentDto payment)
    {
        try
        {
            var query = new GetInvoiceByIdQuery(invoiceId);
            var invoice = await _mediator.Send(query);
            if (invoice is null) return;

            var vm = new RecordPaymentDialogViewModel(_mediator, _attachmentStorageService);
            vm.OnPaymentRecorded = async () =>
            {
                _cacheInvalidationService?.InvalidateAll("InvoicePaymentUpdated");
                await LoadInvoicesAsync();

                var updated = Invoices.FirstOrDefault(i => i.Id == invoiceId);
                if (updated is not null)
                    SelectInvoice(updated);

                if (PaymentsViewModel is not null)
                    await PaymentsViewModel.LoadPaymentsAsync();
            };

            await vm.InitializeForEditAsync(invoice, payment);

            var window = new RecordPaymentWindow { DataContext = vm };
            vm.OnClose = () => window.Close();

            var owner = (Avalonia.Application.Current?.ApplicationLifetime
                as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow;
            if (owner is not null)
                await window.ShowDialog(owner);
            else
                window.Show();
        }
        catch (Exception ex)
        {
            SetError($"Failed to open payment editor: {ex.Message}");
        }
    }

    /// <summary>
    /// Switch to the Invoices tab.
    /// </summary>
    [RelayCommand]
    private void SwitchToInvoicesTab()
    {
        SelectedTabIndex = 0;
    }

    /// <summary>
    /// Switch to the Payments tab.
    /// </summary>
    [RelayCommand]
    private void SwitchToPaymentsTab()
    {
        SelectedTabIndex = 1;
    }

    /// <summary>
    /// Called when tab index changes - initializes PaymentsViewModel on first switch.
    /// </summary>
    partial void OnSelectedTabIndexChanged(int value)
    {
        if (value == 1 && PaymentsViewModel is null)
        {
            // The Payments view model is created on the first switch to its tab and reused after
            // that. Its first load is started here without waiting for it.
            PaymentsViewModel = new InvoicePaymentsViewModel(_mediator, _settingsService);
            PaymentsViewModel.OnNavigateToInvoice = async invoiceId =>
            {
                // Switch to Invoices tab
                SelectedTabIndex = 0;

                // Find and select invoice in the Invoices tab
                var invoice = Invoices.FirstOrDefault(i => i.Id == invoiceId);
                if (invoice is not null)
                {
                    SelectInvoice(invoice);
                }
                else
                {
                    // Invoice not visible under the current filter — widen the date range to AllTime.
                    var allTime = DateRangePresets.FirstOrDefault(d => d.Preset == DateRangePreset.AllTime);
                    if (allTime is not null)
                    {
                        // Raising the initializing flag around the preset change makes the change
                        // handler skip saving AllTime as the default and makes DebouncedReload
                        // return early, so only the explicit load below runs.
                        _isFilterInitializing = true;
                        SelectedDateRange = allTime;
                        _isFilterInitializing = false;

                        // The load is awaited so that Invoices holds the widened result before the
                        // lookup below; if the invoice is still not found, nothing is selected.
                        await LoadInvoicesAsync();

                        invoice = Invoices.FirstOrDefault(i => i.Id == invoiceId);
                        if (invoice is not null)
                        {
                            SelectInvoice(invoice);
                        }
                    }
                }
            };
            PaymentsViewModel.OnEditPayment = async (invoiceId, payment) =>
            {
                await OpenEditPaymentDialogAsync(invoiceId, payment);
            };
            PaymentsViewModel.OnDeletePayment = async payment =>
            {
                await DeletePaymentFromListAsync(payment);
            };
            PaymentsViewModel.LoadPaymentsAsync();
        }
    }

    /// <summary>
    /// Open the edit dialog for a payment from the payments list.
    /// </summary>
    private async Task OpenEditPaymentDialogAsync(Guid invoiceId, InvoicePaymentListItemDto paymentListItem)
    {
        // The list item is copied field by field into the detail payment type that the edit dialog
        // accepts.
        var payment = new InvoicePaymentDto
        {
            Id = paymentListItem.PaymentId,
            InvoiceId = paymentListItem.InvoiceId,
            PaymentDate = paymentListItem.PaymentDate,
            Amount = paymentListItem.Amount,
            Method = paymentListItem.Method,
            ReferenceNumber = paymentListItem.ReferenceNumber,
            LinkedTransactionId = paymentListItem.LinkedTransactionId,
            Notes = paymentListItem.Notes,
            RecordedAt = paymentListItem.RecordedAt
        };
        await OpenEditPaymentDialogAsync(invoiceId, payment);
    }

    /// <summary>
    /// Delete a payment from the payments list with confirmation.
    /// </summary>
    private async Task DeletePaymentFromListAsync(InvoicePaymentListItemDto payment)
    {
        try
        {
            // Show confirmation dialog
            var confirmed = await ShowConfirmationAsync("Remove Payment",
                $"Remove this {payment.Amount:C} payment from invoice {payment.InvoiceNumber}?",
                "Remove");

            if (!confirmed) return;

            // If there's a linked transaction, ask if they want to delete it too
            bool deleteLinkedTransaction = false;
            // The second question is asked only when a deposit transaction is linked. Declining it
            // still removes the payment record.
            if (payment.LinkedTransactionId is not null)
            {
                deleteLinkedTransaction = await ShowConfirmationAsync("Delete Linked Transaction?",
                    "This payment is linked to a deposit transaction. Would you like to also delete the transaction, or just remove the payment record?",
                    "Delete Transaction");
            }

            // The Remove confirmation was already given above. Declining the second question only
            // keeps the linked transaction.
            await _mediator.Send(new DeleteInvoicePaymentCommand(payment.PaymentId, payment.InvoiceId, deleteLinkedTransaction));

            _cacheInvalidationService?.InvalidateAll("InvoicePaymentDeleted");
            await LoadInvoicesAsync();
            if (PaymentsViewModel is not null)
                await PaymentsViewModel.LoadPaymentsAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to delete payment: {ex.Message}");
        }
    }

    /// <summary>
    /// Print a single invoice.
    /// </summary>
    private async Task PrintInvoice(InvoiceItemViewModel invoice)
    {
        try
        {
            IsPrinting = true;

            // The invoice number is sanitized before it becomes part of a temp file name.
            var tempPath = Shared.Utilities.FileNameHelper.GetSafeTempFilePath($"Invoice-{Shared.Utilities.FileNameHelper.SanitizeFileName(invoice.InvoiceNumber, "")}", ".pdf");

            // Generate PDF to temp file
            await _pdfService.SaveInvoicePdfAsync(invoice.Id, tempPath);

            // Open the PDF with the default application (user can print from there)
            var startInfo = new System.Diagnostics.ProcessStartInfo
            {
                FileName = tempPath,
                UseShellExecute = true
            };
            System.Diagnostics.Process.Start(startInfo);
        }
        catch (Exception ex)
        {
            SetError($"Failed to print invoice: {ex.Message}");
        }
        finally
        {
            // IsPrinting is cleared once the viewer is launched, not when printing finishes.
            IsPrinting = false;
        }
    }

    /// <summary>
    /// Print the currently selected invoice (keyboard shortcut).
    /// </summary>
    [RelayCommand]
    private async Task PrintSelectedInvoiceAsync()
    {
        if (SelectedInvoice is not null)
        {
            await PrintInvoice(SelectedInvoice);
        }
    }

    /// <summary>
    /// Whether the selected invoice can be emailed (draft, paid or voided invoices cannot).
    /// </summary>
    public bool CanEmailSelectedInvoice
    {
        get
        {
            if (SelectedInvoice is null) return false;
            // Any status not listed here, including Sent, Overdue and PartiallyPaid, allows email.
            return SelectedInvoice.Status switch
            {
                Domain.Invoicing.InvoiceStatus.Draft => false,
                Domain.Invoicing.InvoiceStatus.Paid => false,
                Domain.Invoicing.InvoiceStatus.Cancelled => false,
                _ => true
            };
        }
    }

    /// <summary>
    /// Email the selected invoice via NavigateTo — InvoiceDetailViewModel has the email functionality.
    /// </summary>
    [RelayCommand]
    private void EmailSelectedInvoice()
    {
        if (SelectedInvoice is not null && CanEmailSelectedInvoice)
        {
            _navigationService.NavigateTo("InvoiceDetail", SelectedInvoice.Id);
        }
    }

    /// <summary>
    /// Whether the selected invoice can be reverted to draft (only Sent invoices).
    /// </summary>
    public bool CanRevertSelectedToDraft
    {
        get
        {
            var invoice = SelectedInvoice;
            if (invoice is null) return false;
            return invoice.Status == Domain.Invoicing.InvoiceStatus.Sent;
        }
    }

    /// <summary>
    /// Revert the selected invoice back to draft status.
    /// </summary>
    [RelayCommand]
    private async Task RevertSelectedToDraftAsync()
    {
        if (SelectedInvoice is null || !CanRevertSelectedToDraft) return;

        IsLoading = true;
        try
        {
            var invoiceId = SelectedInvoice.Id;
            await _mediator.Send(new RevertToDraftCommand(invoiceId));

            _cacheInvalidationService?.InvalidateAll("InvoiceReverted");

            // The panel is closed before reloading, since the old item is replaced and its status
            // has changed.
            CloseDetailPanel();
            await LoadInvoicesAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to revert invoice: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

}
