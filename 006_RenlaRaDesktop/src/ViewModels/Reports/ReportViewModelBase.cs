using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;
using RenlaRa.Application.Tags.Queries.GetAllTags;
using RenlaRa.Application.Transactions.Queries.SearchTransactions;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Domain.Transactions;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Common;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Domain.Categorization;
using System.Linq;
using RenlaRa.Application.Export.Models;

namespace RenlaRa.Desktop.ViewModels.Reports;

/// <summary>
/// Base class for report view models providing shared filtering, refresh, and navigation functionality.
/// </summary>
public abstract partial class ReportViewModelBase : ViewModelBase, IDisposable
{
    /// <summary>
    /// Accepted transaction statuses for reports — excludes Voided transactions.
    /// </summary>
    private static readonly HashSet<string> AcceptedStatuses = new(StringComparer.OrdinalIgnoreCase)
    {
        nameof(TransactionStatus.Pending),
        nameof(TransactionStatus.Cleared),
        nameof(TransactionStatus.Reconciled)
    };

    protected readonly IMediator Mediator;
    protected readonly INavigationService? NavigationService;
    protected readonly IDesktopSettingsService? SettingsService;
    private readonly ICacheInvalidationService? _cacheInvalidationService;
    private ILogger? _baseLogger;
    private bool _dataStale;
    private bool _pendingRefresh;
    private ILogger? GetOrCreateBaseLogger()
    {
        // A failed or null logger lookup is retried on the next call. Logging is optional, and
        // every use is null-conditional.
        if (_baseLogger != null) return _baseLogger;
        try { _baseLogger = App.GetService<ILoggerFactory>()?.CreateLogger("ReportViewModelBase"); } catch { }
        return _baseLogger;
    }

    /// <summary>
    /// True until InitializeAsync starts. Blocks RefreshData from firing
    /// on every DateRange/Account assignment before the report is initialized.
    /// </summary>
    protected bool _isConstructing = true;

    /// <summary>
    /// Title displayed at the top of the report.
    /// </summary>
    [ObservableProperty]
    private string _reportTitle = string.Empty;

    /// <summary>
    /// Company name from settings, displayed on printed and exported reports.
    /// </summary>
    protected string? ReportCompanyName => SettingsService?.CompanyName is { } name && !string.IsNullOrWhiteSpace(name) ? name : null;

    /// <summary>
    /// Company name for display and printing. Same as <see cref="ReportCompanyName"/> for convenient paper-report header access.
    /// </summary>
    public string DisplayCompanyName => ReportCompanyName ?? string.Empty;

    /// <summary>
    /// Subtitle showing the selected date range.
    /// </summary>
    [ObservableProperty]
    private string _reportSubtitle = string.Empty;

    /// <summary>
    /// Categorized list of available date range presets for the dropdown (includes separators).
    /// </summary>
    public ObservableCollection<DateRangePresetItem> DateRangePresets { get; } = [];

    /// <summary>
    /// Currently selected date range preset (wraps the preset with display name and separator info).
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowCustomDateRange))]
    [NotifyPropertyChangedFor(nameof(DateRangeDisplayText))]
    private DateRangePresetItem? _selectedDateRangePreset;

    /// <summary>
    /// Start date for custom date range.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DateRangeDisplayText))]
    private DateTime _startDate = DateTime.Today.AddMonths(-1);

    /// <summary>
    /// End date for custom date range.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DateRangeDisplayText))]
    private DateTime _endDate = DateTime.Today;

    /// <summary>
    /// Whether to show custom date range inputs.
    /// </summary>
    public bool ShowCustomDateRange => SelectedDateRangePreset?.Preset == DateRangePreset.Custom;

    /// <summary>
    /// Display text for the current date range selection.
    /// </summary>
    public string DateRangeDisplayText
    {
        get
        {
            if (SelectedDateRangePreset?.Preset == DateRangePreset.Custom)
            {
                // Custom shows the actual dates. Every other preset shows its name.
                return $"{StartDate:MMM d, yyyy} - {EndDate:MMM d, yyyy}";
            }
            return SelectedDateRangePreset?.DisplayName ?? "Select date range";
        }
    }

    /// <summary>
    /// List of accounts for filtering. Data loaded asynchronously.
    /// </summary>
    public ObservableCollection<AccountFilterItem> Accounts { get; } = [];

    /// <summary>
    /// Currently selected account for filtering.
    /// </summary>
    [ObservableProperty]
    private AccountFilterItem? _selectedAccount;

    /// <summary>
    /// Available export formats.
    /// </summary>
    public ObservableCollection<ExportFormatItem> ExportFormats { get; } = [];
    /// <summary>
    /// Whether data is currently being refreshed.
    /// </summary>
    [ObservableProperty]
    private bool _isRefreshing;

    /// <summary>
    /// Whether report data has been loaded.
    /// </summary>
    [ObservableProperty]
    private bool _hasData;

    /// <summary>
    /// Message shown when no data is available.
    /// </summary>
    [ObservableProperty]
    private string _noDataMessage = "No data available for the selected period.";

    /// <summary>
    /// Currently selected report tab index (for reports with tabs like TaxSummary).
    /// </summary>
    [ObservableProperty]
    private int _selectedTabIndex;

    /// <summary>
    /// Whether graph/visualization view is currently shown instead of table.
    /// </summary>
    [ObservableProperty]
    private bool _hasGraph;

    /// <summary>
    /// Whether the report supports column-header sorting.
    /// </summary>
    [ObservableProperty]
    private bool _isSortEnabled;

    /// <summary>
    /// Callback when IsSortEnabled changes — resets sort state when disabled.
    /// </summary>
    partial void OnIsSortEnabledChanged(bool value)
    {
        // Turning sorting off clears the column and direction and asks the derived report to
        // restore its natural order.
        if (!value)
        {
            SortColumn = null;
            SortAscending = true;
            RestoreDefaultSort();
        }
    }

    /// <summary>
    /// Currently sorted column name (matches MemberPath on DataGrid columns).
    /// </summary>
    [ObservableProperty]
    private string? _sortColumn;

    /// <summary>
    /// Whether the current column is sorted ascending.
    /// </summary>
    [ObservableProperty]
    private bool _sortAscending = true;

    /// <summary>
    /// Whether the transaction drilldown panel is currently visible.
    /// </summary>
    [ObservableProperty]
    private bool _showDrilldown;

    /// <summary>
    /// Title shown in the drilldown panel.
    /// </summary>
    [ObservableProperty]
    private string _drilldownTitle = string.Empty;

    /// <summary>
    /// Transaction items shown in the drilldown panel.
    /// </summary>
    public ObservableCollection<TransactionDrilldownItem> DrilldownTransactions { get; } = [];

    /// <summary>
    /// Available business type filter options.
    /// </summary>
    public ObservableCollection<BusinessTypeFilterItem> BusinessTypeFilters { get; } = [];

    /// <summary>
    /// Currently selected business type filter.
    /// </summary>
    [ObservableProperty]
    private BusinessTypeFilterItem? _selectedBusinessTypeFilter;

    /// <summary>
    /// Whether the business type filter is locked (cannot be changed by user).
    /// When true, the filter shows a disabled state with an explanatory overlay.
    /// </summary>
    [ObservableProperty]
    private bool _isBusinessTypeFilterLocked;

    /// <summary>
    /// Available tag filter options.
    /// </summary>
    public ObservableCollection<TagFilterItem> TagFilters { get; } = [];

    /// <summary>
    /// Currently selected tag filter.
    /// </summary>
    [ObservableProperty]
    private TagFilterItem? _selectedTagFilter;

    protected ReportViewModelBase(IMediator mediator, INavigationService? navigationService = null, IDesktopSettingsService? settingsService = null, ICacheInvalidationService? cacheInvalidationService = null)
    {
        Mediator = mediator;
        NavigationService = navigationService;
        SettingsService = settingsService;
        _cacheInvalidationService = cacheInvalidationService;

        if (_cacheInvalidationService != null)
        {
            // The handler is attached for this instance's lifetime and detached in Dispose, when the
            // navigation cache drops the report or its file closes.
            _cacheInvalidationService.CacheInvalidated += OnCacheInvalidated;
        }

        // The default preset is set while _isConstructing is still true, so no refresh starts from
        // the constructor.
        InitializeDateRangePresets();
        InitializeExportFormats();
        InitializeBusinessTypeFilters();
    }

    /// <summary>
    /// Detaches from cache invalidation, so a dropped report is no longer kept alive and reloaded.
    /// </summary>
    public void Dispose()
    {
        if (_cacheInvalidationService != null)
        {
            _cacheInvalidationService.CacheInvalidated -= OnCacheInvalidated;
        }
    }

    private void OnCacheInvalidated(object? sender, CacheInvalidatedEventArgs e)
    {
        // Only All and Transactions invalidations refresh reports. Other cache types are ignored.
        if (e.CacheType == CacheType.All || e.CacheType == CacheType.Transactions)
        {
            _dataStale = true;
            // Before InitializeAsync runs, only the stale mark is recorded. The first load will
            // pick up the new data anyway.
            if (!_isConstructing)
            {
                // ViewModel is already initialized - refresh now
                _ = RefreshDataAsync();
            }
        }
    }

    /// <summary>
    /// Initializes the date range preset dropdown with grouped items (includes separators).
    /// </summary>
    private void InitializeDateRangePresets()
    {
        DateRangePresets.Clear();
        var grouped = DateRangePresetExtensions.BuildGroupedPresets();
        foreach (var item in grouped)
            DateRangePresets.Add(item);

        // Default to "This Month to Date", falling back to "This Month".
        var defaultItem = DateRangePresets.FirstOrDefault(p => !p.IsSeparator && p.Preset == DateRangePreset.ThisMonthToDate)
                       ?? DateRangePresets.FirstOrDefault(p => !p.IsSeparator && p.Preset == DateRangePreset.ThisMonth);
        // If neither preset exists, this stays null and the dates keep their field defaults.
        SelectedDateRangePreset = defaultItem;
    }

    /// <summary>
    /// Initializes export format options.
    /// </summary>
    private void InitializeExportFormats()
    {
        ExportFormats.Clear();
        ExportFormats.Add(new ExportFormatItem { Format = ExportFormat.Csv, DisplayName = "CSV" });
        ExportFormats.Add(new ExportFormatItem { Format = ExportFormat.Pdf, DisplayName = "PDF", IsEnabled = true });
        ExportFormats.Add(new ExportFormatItem { Format = ExportFormat.Excel, DisplayName = "Excel", IsEnabled = false });
    }

    /// <summary>
    /// Initializes business type filter options.
    /// </summary>
    private void InitializeBusinessTypeFilters()
    {
        BusinessTypeFilters.Clear();
        BusinessTypeFilters.Add(new BusinessTypeFilterItem { DisplayName = "All", FilterValue = null, IsAll = true });
        BusinessTypeFilters.Add(new BusinessTypeFilterItem { DisplayName = "Personal", FilterValue = "Personal" });
        BusinessTypeFilters.Add(new BusinessTypeFilterItem { DisplayName = "Business", FilterValue = "Business" });
        // "All" is selected first, so no business-type filter applies until the user changes it.
        SelectedBusinessTypeFilter = BusinessTypeFilters.First();
    }

    /// <summary>
    /// Loads the list of accounts for filtering.
    /// </summary>
    protected async Task InitializeAccountsAsync()
    {
        Accounts.Clear();
        // The "All Accounts" entry is added first and kept if the query fails, so the filter
        // always has at least one item and a selection.
        Accounts.Add(new AccountFilterItem { Id = null, Name = "All Accounts", IsAllAccounts = true });

        try
        {
            var query = new GetAllAccountsQuery();
            var accounts = await Mediator.Send(query);

            foreach (var account in accounts.OrderBy(a => a.Name))
            {
                Accounts.Add(new AccountFilterItem
                {
                    Id = account.Id,
                    Name = account.Name,
                    AccountType = account.AccountType
                });
            }
        }
        catch
        {
            // If loading fails, just keep the "All Accounts" option
        }

        // This assignment always triggers a refresh once initialization has begun.
        SelectedAccount = Accounts.FirstOrDefault();
    }

    [RelayCommand]
    protected void CloseDrilldown()
    {
        ShowDrilldown = false;
        DrilldownTransactions.Clear();
        DrilldownTitle = string.Empty;
    }

    /// <summary>
    /// Loads report data using current filter settings.
    /// </summary>
    [RelayCommand]
    protected async Task RefreshDataAsync()
    {
        var logger = GetOrCreateBaseLogger();
        var vmName = GetType().Name;

        // Prevent concurrent refresh operations
        if (IsRefreshing)
        {
            // A refresh requested mid-load is not dropped. It is remembered and replayed once the
            // current load finishes, so the last filter change always gets a load of its own.
            _pendingRefresh = true;
            logger?.LogWarning("[ReportBase] RefreshDataAsync QUEUED for {Type} - already refreshing, will re-run after current completes", vmName);
            return;
        }

        // Set flag IMMEDIATELY (synchronously) before any asynchronous work begins to prevent race conditions from multiple property changes
        logger?.LogInformation("[ReportBase] RefreshDataAsync STARTING for {Type}", vmName);
        // IsRefreshing is set before the first await. Property-change handlers that fire in the
        // same synchronous burst then see the flag and queue instead of starting a second load.
        IsRefreshing = true;
        IsLoading = true;
        ClearError();

        // Close any open drilldown before refreshing
        if (ShowDrilldown)
        {
            // The drilldown lists rows from the previous load, so it is closed before they are
            // replaced.
            CloseDrilldown();
        }

        try
        {
            await LoadReportDataAsync();
            UpdateReportSubtitle();
            HasData = true;
            logger?.LogInformation("[ReportBase] RefreshDataAsync COMPLETED for {Type}, HasData={HasData}", vmName, HasData);
        }
        catch (Exception ex)
        {
            logger?.LogError(ex, "[ReportBase] RefreshDataAsync FAILED for {Type}: {Message}", vmName, ex.Message);
            SetError($"Failed to load report: {ex.Message}");
            // On failure the previous report rows are left as they were, and only HasData shows
            // the load failed.
            HasData = false;
        }
        finally
        {
            IsRefreshing = false;
            IsLoading = false;
        }

        // If a refresh was requested while we were busy, run it now
        if (_pendingRefresh)
        {
            _pendingRefresh = false;
            logger?.LogInformation("[ReportBase] Executing QUEUED refresh for {Type} with latest filter state", vmName);
            // Runs the queued refresh only after IsRefreshing is cleared, so it reads whatever
            // filters are set now. Any number of requests made during one load collapse into a
            // single extra pass, because _pendingRefresh is a flag and not a counter.
            await RefreshDataAsync();
        }
    }

    /// <summary>
    /// Loads the actual report data. Must be overridden by derived classes.
    /// </summary>
    protected abstract Task LoadReportDataAsync();

    /// <summary>
    /// Updates the report subtitle based on current settings.
    /// </summary>
    protected virtual void UpdateReportSubtitle()
    {
        // The subtitle always shows the current dates, whatever preset is selected.
        var subtitle = $"{StartDate:MMMM d, yyyy} - {EndDate:MMMM d, yyyy}";
        if (SelectedBusinessTypeFilter != null && !SelectedBusinessTypeFilter.IsAll)
        {
            subtitle += $" ({SelectedBusinessTypeFilter.DisplayName} Only)";
        }
        ReportSubtitle = subtitle;
    }

    [RelayCommand]
    protected void GoBack()
    {
        NavigationService?.NavigateTo("Reports");
    }

    /// <summary>
    /// Toggle column-header sort. Emits the column name — derived ViewModels override
    /// to call SortCollection with column-specific comparers.
    /// </summary>
    public void HandleColumnSort(string sortMemberPath)
    {
        if (!IsSortEnabled || string.IsNullOrEmpty(sortMemberPath)) return;

        // Clicking the same column again flips the direction. A new column always starts
        // ascending.
        if (SortColumn == sortMemberPath)
            SortAscending = !SortAscending;
        else
        {
            SortColumn = sortMemberPath;
            SortAscending = true;
        }

        // Derived ViewModels override this to sort their collections
        ApplyCurrentSort();
    }

    /// <summary>
    /// Override in derived ViewModels to apply the current sort to their collections.
    /// </summary>
    protected virtual void ApplyCurrentSort()
    {
        // Default: no-op. Derived classes implement.
    }

    /// <summary>
    /// Override in derived ViewModels to restore their default/unsorted order.
    /// Called when sort is disabled.
    /// </summary>
    protected virtual void RestoreDefaultSort()
    {
        SortColumn = null;
        SortAscending = true;
    }

    /// <summary>
    /// Sorts an ObservableCollection by the given column. Uses a keySelector function
    /// that returns the value for a given item and column name.
    /// Called by derived ViewModels from their ApplyCurrentSort().
    /// </summary>
    protected static void SortCollection<T>(
        ObservableCollection<T> collection,
        string? column,
        bool ascending,
        Func<T, string, IComparable?> keySelector,
        Func<IEnumerable<T>, IEnumerable<T>> defaultSort)
    {
        IEnumerable<T> sorted;
        // With no column set, the caller's default order is used. The list is copied first so the
        // collection can be cleared safely.
        if (string.IsNullOrEmpty(column))
            sorted = defaultSort(collection.ToList());
        else
            sorted = ascending
                ? collection.OrderBy(x => keySelector(x, column)!)
                : collection.OrderByDescending(x => keySelector(x, column)!);

        // The result is materialized before Clear because the sorted query reads from the
        // collection being cleared.
        var list = sorted.ToList();
        collection.Clear();
        foreach (var item in list) collection.Add(item);
    }

    /// <summary>
    /// Shows the transaction drilldown panel with the specified transactions.
    /// </summary>
    protected void ShowTransactionDrilldown(string title, IEnumerable<TransactionDrilldownItem> transactions)
    {
        DrilldownTitle = title;
        DrilldownTransactions.Clear();
        foreach (var txn in transactions)
            DrilldownTransactions.Add(txn);
        ShowDrilldown = true;
    }

    /// <summary>
    /// Exports the report in the specified format.
    /// </summary>
    [RelayCommand]
    protected async Task ExportAsync(ExportFormatItem? format)
    {
        // Disabled formats such as Excel are ignored silently. Each report writes its own CSV text
        // through SaveCsvAsync.
        if (format == null || !format.IsEnabled)
            return;

        IsLoading = true;
        try
        {
            await PerformExportAsync(format.Format);
        }
        catch (Exception ex)
        {
            SetError($"Export failed: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Performs the actual export. Override in derived classes for custom export logic.
    /// </summary>
    protected virtual async Task PerformExportAsync(ExportFormat format)
    {
        if (format == ExportFormat.Pdf)
        {
            await ExportToPdfAsync();
        }
    }

    /// <summary>
    /// Exports the report to PDF format.
    /// </summary>
    protected virtual async Task ExportToPdfAsync()
    {
        try
        {
            var pdfBytes = GeneratePdfBytes();
            // A null or empty result means the report has no PDF support. It is reported as an
            // error, and no file is written.
            if (pdfBytes == null || pdfBytes.Length == 0)
            {
                SetError("PDF generation not available for this report");
                return;
            }

            var folder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                "RenlaRa", "Reports");
            Directory.CreateDirectory(folder);

            // The timestamp to the second keeps repeated exports of the same report from
            // overwriting each other. Only spaces are replaced in the title.
            var filename = $"{ReportTitle.Replace(" ", "_")}_{DateTime.Now:yyyyMMdd_HHmmss}.pdf";
            var filePath = Path.Combine(folder, filename);
            await File.WriteAllBytesAsync(filePath, pdfBytes);

            // Open the PDF
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = filePath,
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            SetError($"Failed to export PDF: {ex.Message}");
        }
    }

    /// <summary>
    /// Saves a report's CSV text to the reports folder, as the PDF export saves its file, and opens it.
    /// </summary>
    protected async Task SaveCsvAsync(string csv)
    {
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "RenlaRa", "Reports");
        Directory.CreateDirectory(folder);
        var filePath = Path.Combine(folder, $"{ReportTitle.Replace(" ", "_")}_{DateTime.Now:yyyyMMdd_HHmmss}.csv");
        await File.WriteAllTextAsync(filePath, csv);
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = filePath, UseShellExecute = true });
    }

    /// <summary>
    /// Generates PDF bytes for the current report.
    /// Override in derived classes to provide report-specific PDF generation.
    /// </summary>
    protected virtual byte[]? GeneratePdfBytes()
    {
        return null;
    }

    /// <summary>
    /// Shows print preview and prints the report.
    /// </summary>
    [RelayCommand]
    protected virtual async Task PrintAsync()
    {
        try
        {
            var printService = App.GetService<IPrintService>();
            // The print service is resolved at call time, so a missing registration shows an error
            // instead of throwing.
            if (printService == null)
            {
                SetError("Print service not available");
                return;
            }

            var printableDoc = CreatePrintableDocument();
            await printService.ShowPrintPreviewAsync(printableDoc, App.MainWindow);
        }
        catch (Exception ex)
        {
            SetError($"Print failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Creates a PrintableDocument for the current report.
    /// Override in derived classes to customize print settings.
    /// </summary>
    protected virtual PrintableDocument CreatePrintableDocument()
    {
        return new PrintableDocument
        {
            Title = ReportTitle,
            DefaultOrientation = GetDefaultPrintOrientation(),
            DefaultPaperSize = PaperSize.Letter,
            DateRangeText = DateRangeDisplayText,
            IncludePageNumbers = true,
            PdfGenerator = GeneratePdfBytes,
            LayoutInfoProvider = GetLayoutInfo,
            ScaledPdfGenerator = GenerateScaledPdfBytes
        };
    }

    /// <summary>
    /// Gets the default print orientation for this report.
    /// </summary>
    protected virtual PageOrientation GetDefaultPrintOrientation()
    {
        return PageOrientation.Portrait;
    }

    /// <summary>
    /// Gets the layout information for print scaling.
    /// Override in derived classes to provide report-specific layout info.
    /// </summary>
    protected virtual RenlaRa.Desktop.Services.Reporting.ReportLayoutInfo? GetLayoutInfo()
    {
        return null;
    }

    /// <summary>
    /// Generates PDF bytes with scaling applied for print fitting.
    /// Override in derived classes to provide scaled PDF generation.
    /// </summary>
    protected virtual byte[]? GenerateScaledPdfBytes(
        RenlaRa.Desktop.Services.Reporting.ScalingResult scalingResult,
        PaperSize paperSize,
        PageOrientation orientation,
        PageMargins margins)
    {
        // Default: use unscaled version
        return GeneratePdfBytes();
    }

    /// <summary>
    /// Gets transactions filtered by the current report settings.
    /// </summary>
    protected async Task<IReadOnlyList<TransactionListItemDto>> GetFilteredTransactionsAsync()
    {
        return await GetTransactionsForPeriodAsync(StartDate, EndDate);
    }

    /// <summary>
    /// Gets non-voided transactions filtered by status, business type, and tag.
    /// Account filtering is handled at the query level via AccountId.
    /// </summary>
    protected async Task<IReadOnlyList<TransactionListItemDto>> GetTransactionsForPeriodAsync(
        DateTime periodStart,
        DateTime periodEnd)
    {
        var logger = GetOrCreateBaseLogger();

        var dateRange = RenlaRa.Application.Common.Models.DateRange.Custom(
            DateOnly.FromDateTime(periodStart),
            DateOnly.FromDateTime(periodEnd));

        // Pass account filter to the query level
        var query = new SearchTransactionsQuery
        {
            DateRange = dateRange,
            AccountId = SelectedAccount?.IsAllAccounts == true ? null : SelectedAccount?.Id,
            PageSize = 50000
        };
        var result = await Mediator.Send(query);

        logger?.LogInformation("[ReportBase] GetTransactionsForPeriodAsync: fetched {Count} items from query (period {Start:d} - {End:d})",
            result.Items.Count, periodStart, periodEnd);

        // Filter out voided transactions via the status whitelist
        var statusFiltered = result.Items.Where(t => AcceptedStatuses.Contains(t.Status)).ToList();
        logger?.LogInformation("[ReportBase] After status filter: {Count} accepted transactions", statusFiltered.Count);

        IEnumerable<TransactionListItemDto> filtered = statusFiltered;

        if (SelectedBusinessTypeFilter != null && !SelectedBusinessTypeFilter.IsAll)
        {
            var filterValue = SelectedBusinessTypeFilter.FilterValue;
            logger?.LogInformation("[ReportBase] Applying BusinessType filter: '{FilterValue}' (IsAll={IsAll})",
                filterValue, SelectedBusinessTypeFilter.IsAll);
            // This grouping runs only for the log message. It enumerates the list a second time
            // and does not change the result.
            var byTypeDistribution = statusFiltered.GroupBy(t => t.BusinessType)
                .Select(g => $"{g.Key}={g.Count()}");
            logger?.LogInformation("[ReportBase] BusinessType distribution before filter: {Distribution}",
                string.Join(", ", byTypeDistribution));
            // Mixed transactions pass both the Personal and the Business filter. For example, with
            // 3 Personal, 2 Business and 1 Mixed, selecting Business leaves 3.
            filtered = filtered.Where(t =>
                t.BusinessType == filterValue ||
                t.BusinessType == nameof(BusinessType.Mixed));
        }
        else
        {
            logger?.LogInformation("[ReportBase] BusinessType filter: NOT applied (filter={FilterName}, IsAll={IsAll})",
                SelectedBusinessTypeFilter?.DisplayName ?? "null", SelectedBusinessTypeFilter?.IsAll);
        }

        // A tag item without an Id is treated like "All Tags" and filters nothing.
        if (SelectedTagFilter != null && !SelectedTagFilter.IsAllTags && SelectedTagFilter.Id.HasValue)
        {
            var tagId = SelectedTagFilter.Id.Value;
            filtered = filtered.Where(t => t.TagIds.Contains(tagId));
        }

        var final = filtered.ToList();
        logger?.LogInformation("[ReportBase] Final filtered result: {Count} transactions", final.Count);
        return final;
    }

    /// <summary>
    /// Expands split transactions into individual split line items.
    /// Each split becomes a synthetic TransactionListItemDto with the split's amount,
    /// category, and category type — grouping by category uses the real split data.
    /// Non-split transactions pass through unchanged.
    /// </summary>
    protected static IReadOnlyList<TransactionListItemDto> ExpandSplitsForReporting(
        IReadOnlyList<TransactionListItemDto> transactions)
    {
        var expanded = new List<TransactionListItemDto>(transactions.Count);
        foreach (var t in transactions)
        {
            // Reports never include transfers.
            if (t.IsTransfer || t.CategoryName == "[Transfer]") continue;

            if (t.IsSplit)
            {
                // If the splits are missing or empty, fall back to the original.
                var splits = t.Splits;
                // A transaction marked as split but with a null or empty split list is kept whole,
                // with its own category and amount.
                if (splits != null && splits.Count > 0)
                {
                    foreach (var split in t.Splits)
                    {
                        // Each split becomes its own row that copies every other field from the
                        // parent. For example, a 100.00 split into 60.00 Food and 40.00 Fuel gives
                        // two rows with the parent's date, account and tags. Summing their amounts
                        // gives the parent total only if the splits add up to it.
                        expanded.Add(t with
                        {
                            Amount = split.Amount,
                            CategoryId = split.CategoryId,
                            CategoryName = split.CategoryName,
                            CategoryType = split.CategoryType,
                            IsSplit = false,
                            Splits = null
                        });
                    }
                    continue;
                }
            }
            
            expanded.Add(t);
        }
        return expanded;
    }

    /// <summary>
    /// Checks if a transaction is income based on CategoryType string or positive amount.
    /// Consolidates the repeated ternary checks used across report ViewModels.
    /// </summary>
    protected static bool IsIncomeByTypeAndAmount(string? categoryType, decimal amount) =>
        categoryType != null
            ? Enum.TryParse<CategoryType>(categoryType, ignoreCase: true, out var ct) && ct.IsIncomeLike()
            : amount > 0;

    /// <summary>
    /// Checks if a transaction is an expense based on CategoryType string or negative amount.
    /// </summary>
    protected static bool IsExpenseByTypeAndAmount(string? categoryType, decimal amount) =>
        categoryType != null
            ? Enum.TryParse<CategoryType>(categoryType, ignoreCase: true, out var ct) && ct.IsExpenseLike()
            : amount < 0;

    /// <summary>
    /// Checks if a transaction is income based on its category info.
    /// </summary>
    protected static bool IsIncomeTransaction(TransactionListItemDto t) =>
        IsIncomeByTypeAndAmount(t.CategoryType, t.Amount);

    /// <summary>
    /// Checks if a transaction is an expense based on its category info.
    /// </summary>
    protected static bool IsExpenseTransaction(TransactionListItemDto t) =>
        IsExpenseByTypeAndAmount(t.CategoryType, t.Amount);

    /// <summary>
    /// Recursively flattens a category tree into a dictionary of category ID → DeductiblePercent.
    /// </summary>
    protected static void FlattenCategoryTree(IReadOnlyList<CategoryTreeItemDto> nodes, Dictionary<Guid, decimal> lookup)
    {
        foreach (var node in nodes)
        {
            // Later nodes with the same Id overwrite earlier ones. The recursion depth follows the
            // tree depth.
            lookup[node.Id] = node.DeductiblePercent;
            if (node.Children is { Count: > 0 })
            {
                FlattenCategoryTree(node.Children, lookup);
            }
        }
    }

    /// <summary>
    /// Loads the list of tags for filtering.
    /// </summary>
    protected async Task InitializeTagsAsync()
    {
        TagFilters.Clear();
        // Like the accounts list, "All Tags" survives a failed load and becomes the selection.
        TagFilters.Add(new TagFilterItem { Id = null, Name = "All Tags", IsAllTags = true });

        try
        {
            var query = new GetAllTagsQuery();
            var tags = await Mediator.Send(query);

            foreach (var tag in tags.OrderBy(t => t.Name))
            {
                TagFilters.Add(new TagFilterItem
                {
                    Id = tag.Id,
                    Name = tag.Name,
                    Color = tag.Color
                });
            }
        }
        catch
        {
            // If loading fails, just keep the "All Tags" option
        }

        SelectedTagFilter = TagFilters.FirstOrDefault();
    }

    /// <summary>
    /// Called when the date range preset changes.
    /// </summary>
    partial void OnSelectedDateRangePresetChanged(DateRangePresetItem? value)
    {
        // Picking a separator reselects "This Month to Date" and returns. The nested change runs
        // this handler again and does the refresh, so this call must not refresh too.
        if (value != null && value.IsSeparator)
        {
            // Separators are not selectable — reset to "This Month to Date"
            var monthToDate = DateRangePresets.FirstOrDefault(d => !d.IsSeparator && d.Preset == DateRangePreset.ThisMonthToDate);
            if (monthToDate != null)
                SelectedDateRangePreset = monthToDate;
            return;
        }

        // Custom keeps the dates the user entered. Every other preset overwrites both dates, and
        // those writes do not refresh on their own because the date handlers only act under
        // Custom.
        if (value != null && value.Preset != DateRangePreset.Custom)
        {
            var (start, end) = value.Preset.GetDateRange();
            StartDate = start;
            EndDate = end;
        }

        if (!_isConstructing)
        {
            _ = RefreshDataAsync();
        }
    }

    /// <summary>
    /// Called when start date changes.
    /// </summary>
    partial void OnStartDateChanged(DateTime value)
    {
        // Only Custom edits refresh here. Preset-driven date changes rely on the preset handler's
        // single refresh.
        if (!_isConstructing && SelectedDateRangePreset?.Preset == DateRangePreset.Custom)
        {
            _ = RefreshDataAsync();
        }
    }

    /// <summary>
    /// Called when end date changes.
    /// </summary>
    partial void OnEndDateChanged(DateTime value)
    {
        if (!_isConstructing && SelectedDateRangePreset?.Preset == DateRangePreset.Custom)
        {
            _ = RefreshDataAsync();
        }
    }

    /// <summary>
    /// Called when the selected account changes.
    /// </summary>
    partial void OnSelectedAccountChanged(AccountFilterItem? value)
    {
        if (!_isConstructing)
        {
            _ = RefreshDataAsync();
        }
    }

    /// <summary>
    /// Called when the selected business type filter changes.
    /// </summary>
    partial void OnSelectedBusinessTypeFilterChanged(BusinessTypeFilterItem? value)
    {
        if (!_isConstructing)
        {
            _ = RefreshDataAsync();
        }
    }

    /// <summary>
    /// Called when the selected tag filter changes.
    /// </summary>
    partial void OnSelectedTagFilterChanged(TagFilterItem? value)
    {
        if (!_isConstructing)
        {
            _ = RefreshDataAsync();
        }
    }

    /// <summary>
    /// Initializes the ViewModel asynchronously.
    /// </summary>
    public virtual async Task InitializeAsync()
    {
        var logger = GetOrCreateBaseLogger();
        logger?.LogInformation("[ReportBase] InitializeAsync STARTING for {Type}, dataStale={Stale}",
            GetType().Name, _dataStale);

        // A staleness mark from before initialization is consumed here, because the full load
        // below replaces any pending refresh. The dirty flag for transactions is cleared along
        // with it.
        if (_dataStale)
        {
            _dataStale = false;
            _cacheInvalidationService?.ClearDirty(CacheType.Transactions);
        }
        // The flag is cleared before the account and tag lists load. Assigning SelectedAccount and
        // SelectedTagFilter there therefore starts refreshes through their change handlers. Those
        // refreshes overlap with the explicit RefreshDataAsync below, which the queue then
        // coalesces.
        _isConstructing = false;
        await InitializeAccountsAsync();
        if (ShowTagFilter)
        {
            await InitializeTagsAsync();
        }
        // Load report data AFTER accounts are ready
        logger?.LogInformation("[ReportBase] InitializeAsync calling RefreshDataAsync for {Type}", GetType().Name);
        await RefreshDataAsync();
        logger?.LogInformation("[ReportBase] InitializeAsync COMPLETED for {Type}", GetType().Name);
    }

    /// <summary>
    /// Override to show/hide the date range filter button. Default: true.
    /// </summary>
    public virtual bool ShowDateRangeFilter => true;

    /// <summary>
    /// Override to show/hide the account filter button. Default: true.
    /// </summary>
    public virtual bool ShowAccountFilter => true;

    /// <summary>
    /// Override to show/hide the business type filter button. Default: true.
    /// </summary>
    public virtual bool ShowBusinessTypeFilter => true;

    /// <summary>
    /// Override to show/hide the tag filter button. Default: true.
    /// </summary>
    public virtual bool ShowTagFilter => true;

    /// <summary>
    /// Override to show/hide the sort toggle button. Default: true.
    /// </summary>
    public virtual bool ShowSortToggle => true;
}
