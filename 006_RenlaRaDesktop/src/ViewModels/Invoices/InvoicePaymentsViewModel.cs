/*
 * Drives a filterable, sortable list of invoice payments. The filter and sort values build a
 * MediatR query, and its result fills the Payments collection and the summary totals, plus a
 * per-method breakdown built from the loaded rows. Changing a filter starts a 600 ms debounce that
 * cancels any pending reload and then loads on the UI thread; picking a date preset sets both
 * dates, so it runs through the same path. Nothing loads during construction, so LoadPaymentsAsync
 * or a later filter change must start the first load. Row actions go to callbacks set from
 * outside, and a PDF export renders the current rows.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Customers.DTOs;
using RenlaRa.Application.Customers.Queries.GetCustomerLookup;
using RenlaRa.Application.Invoices.DTOs;
using RenlaRa.Application.Invoices.Queries.GetAllInvoicePayments;
using RenlaRa.Desktop.ViewModels.Common;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Reporting.Documents;
using RenlaRa.Domain.Billing;

namespace RenlaRa.Desktop.ViewModels.Invoices;

/// <summary>
/// ViewModel for the Invoice Payments page with filtering and export capabilities.
/// </summary>
public partial class InvoicePaymentsViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    private readonly IDesktopSettingsService? _settingsService;
    /// <summary>
    /// Token source of the pending debounced reload; each filter change cancels it and replaces it,
    /// so only the last change within 600 ms triggers a load.
    /// </summary>
    private CancellationTokenSource? _filterDebounceCts;

    #region Observable Properties

    [ObservableProperty]
    private DateTime? _filterStartDate;

    [ObservableProperty]
    private DateTime? _filterEndDate;

    [ObservableProperty]
    private CustomerLookupDto? _selectedCustomer;

    [ObservableProperty]
    private PaymentMethodFilterItem? _selectedMethodFilter;

    [ObservableProperty]
    private LinkFilterItem? _selectedLinkFilter;

    [ObservableProperty]
    private DateRangePresetItem? _selectedDateRange;

    /// <summary>
    /// Computed from SelectedDateRange, so OnSelectedDateRangeChanged raises its change
    /// notification by hand.
    /// </summary>
    public bool ShowCustomDateRange => SelectedDateRange?.Preset == DateRangePreset.Custom;

    [ObservableProperty]
    private int _totalCount;

    [ObservableProperty]
    private decimal _totalAmount;

    /// <summary>
    /// Column name is passed to the query as a string; the default shows the newest payment dates
    /// first.
    /// </summary>
    [ObservableProperty]
    private string _sortBy = nameof(InvoicePaymentListItemDto.PaymentDate);

    [ObservableProperty]
    private bool _sortDescending = true;

    #endregion

    #region Collections

    public ObservableCollection<InvoicePaymentListItemDto> Payments { get; } = [];
    public ObservableCollection<CustomerLookupDto> Customers { get; } = [];
    public ObservableCollection<PaymentMethodFilterItem> MethodFilters { get; } = [];
    public ObservableCollection<LinkFilterItem> LinkFilters { get; } = [];
    public ObservableCollection<DateRangePresetItem> DateRangePresets { get; } = [];

    #endregion

    #region Summary Display
    /// <summary>
    /// One "method: total" segment per payment method, rebuilt after each successful load.
    /// </summary>
    [ObservableProperty]
    private string _methodBreakdownText = string.Empty;

    /// <summary>
    /// Both are computed, so LoadPaymentsAsync raises their change notifications itself; the "C"
    /// format follows the current culture.
    /// </summary>
    public bool HasPayments => Payments.Count > 0;
    public string FormattedTotalAmount => TotalAmount.ToString("C");

    #endregion

    /// <summary>
    /// When a callback is null, its command does nothing.
    /// </summary>
    public Func<Guid, Task>? OnNavigateToInvoice { get; set; }
    public Func<Guid, InvoicePaymentListItemDto, Task>? OnEditPayment { get; set; }
    public Func<InvoicePaymentListItemDto, Task>? OnDeletePayment { get; set; }

    /// <summary>
    /// Stays true while InitializeFilters assigns the default selections, so those assignments
    /// don't start reloads.
    /// </summary>
    private bool _isInitializing = true;

    public InvoicePaymentsViewModel(IMediator mediator,
        IDesktopSettingsService? settingsService = null)
    {
        _mediator = mediator;
        _settingsService = settingsService;
        InitializeFilters();
    }

    #region Debounced Reload

    private void DebouncedReload()
    {
        // The setters in InitializeFilters call this before the default filters are complete.
        if (_isInitializing) return;

        // Cancelling makes the earlier Task.Delay throw TaskCanceledException, which the catch
        // below swallows.
        _filterDebounceCts?.Cancel();
        _filterDebounceCts = new CancellationTokenSource();
        var token = _filterDebounceCts.Token;

        // Runs fire-and-forget on the thread pool. The load is marshalled back to the UI thread
        // because it replaces bound observable collections.
        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(600, token);
                // Covers a cancellation that arrives just after the delay has finished.
                if (token.IsCancellationRequested) return;
                await Dispatcher.UIThread.InvokeAsync(() => LoadPaymentsAsync());
            }
            catch (TaskCanceledException) { }
        });
    }

    #endregion

    partial void OnFilterStartDateChanged(DateTime? value) => DebouncedReload();
    partial void OnFilterEndDateChanged(DateTime? value) => DebouncedReload();
    partial void OnSelectedCustomerChanged(CustomerLookupDto? value) => DebouncedReload();
    partial void OnSelectedMethodFilterChanged(PaymentMethodFilterItem? value) => DebouncedReload();
    partial void OnSelectedLinkFilterChanged(LinkFilterItem? value) => DebouncedReload();

    /// <summary>
    /// A null or separator selection is replaced with All Time. That assignment re-enters this
    /// handler with a real preset, which then applies the dates. If there is no All Time entry, the
    /// selection and dates are left unchanged.
    /// </summary>
    partial void OnSelectedDateRangeChanged(DateRangePresetItem? value)
    {
        if (value is null || value.IsSeparator)
        {
            var allTimePreset = DateRangePresets.FirstOrDefault(d =>
                !d.IsSeparator && d.Preset == DateRangePreset.AllTime);
            if (allTimePreset is not null)
                SelectedDateRange = allTimePreset;
            return;
        }

        OnPropertyChanged(nameof(ShowCustomDateRange));

        // Custom keeps the current dates for the user to edit. Other presets overwrite both dates;
        // each setter calls DebouncedReload, and the debounce merges the two calls into one load.
        if (value.Preset != DateRangePreset.Custom)
        {
            var (start, end) = value.Preset.GetNullableDateRange();
            FilterStartDate = start;
            FilterEndDate = end;
        }
    }

    #region Filter Initialization

    private void InitializeFilters()
    {
        // Populate grouped date range presets
        foreach (var preset in DateRangePresetExtensions.BuildGroupedPresets())
            DateRangePresets.Add(preset);

        // Set default date range from settings
        var defaultPreset = _settingsService?.DefaultDateRangePreset ?? DateRangePreset.AllTime;
        // Falls back to All Time when the saved preset isn't among the built presets.
        SelectedDateRange = DateRangePresets.FirstOrDefault(d => d.Preset == defaultPreset)
                          ?? DateRangePresets.FirstOrDefault(d => d.Preset == DateRangePreset.AllTime);

        // Payment method filters
        MethodFilters.Add(new PaymentMethodFilterItem(null, "All Methods"));
        MethodFilters.Add(new PaymentMethodFilterItem(PaymentMethod.BankTransfer, "Bank Transfer"));
        MethodFilters.Add(new PaymentMethodFilterItem(PaymentMethod.CreditCard, "Credit Card"));
        MethodFilters.Add(new PaymentMethodFilterItem(PaymentMethod.DebitCard, "Debit Card"));
        MethodFilters.Add(new PaymentMethodFilterItem(PaymentMethod.Check, "Check"));
        MethodFilters.Add(new PaymentMethodFilterItem(PaymentMethod.Cash, "Cash"));
        MethodFilters.Add(new PaymentMethodFilterItem(PaymentMethod.OnlinePayment, "Online Payment"));
        MethodFilters.Add(new PaymentMethodFilterItem(PaymentMethod.AutoPay, "Auto-Pay"));
        MethodFilters.Add(new PaymentMethodFilterItem(PaymentMethod.WireTransfer, "Wire Transfer"));
        MethodFilters.Add(new PaymentMethodFilterItem(PaymentMethod.MoneyOrder, "Money Order"));
        MethodFilters.Add(new PaymentMethodFilterItem(PaymentMethod.Other, "Other"));
        // The entry with a null method means no method filter.
        SelectedMethodFilter = MethodFilters[0];

        // Link status filters
        LinkFilters.Add(new LinkFilterItem(null, "All"));
        LinkFilters.Add(new LinkFilterItem(true, "Linked to Transaction"));
        LinkFilters.Add(new LinkFilterItem(false, "Not Linked"));
        SelectedLinkFilter = LinkFilters[0];

        // Cleared only after every default is assigned; the change handlers fired above returned
        // early.
        _isInitializing = false;
    }

    #endregion

    [RelayCommand]
    public async Task LoadPaymentsAsync()
    {
        IsLoading = true;
        ClearError();

        // Customers load only while the list is empty. A failed lookup leaves it empty, so the
        // next load tries again.
        try
        {
            // Load customers if not already loaded
            if (Customers.Count == 0)
                await LoadCustomersAsync();

            // The "All Customers" entry has Guid.Empty, which maps to a null CustomerId, meaning
            // no customer filter. A null Method or LinkedOnly likewise leaves that filter off.
            var query = new GetAllInvoicePaymentsQuery(
                StartDate: FilterStartDate,
                EndDate: FilterEndDate,
                CustomerId: SelectedCustomer?.Id is { } cId && cId != Guid.Empty ? cId : null,
                Method: SelectedMethodFilter?.Method,
                LinkedOnly: SelectedLinkFilter?.Value,
                SortBy: SortBy,
                SortDescending: SortDescending);

            var result = await _mediator.Send(query);

            // Rows are cleared only after Send succeeds; if the query throws, the previous rows
            // stay visible. TotalCount and TotalAmount come from the query result, not from
            // counting rows.
            Payments.Clear();
            foreach (var payment in result.Items) Payments.Add(payment);

            TotalCount = result.TotalCount;
            TotalAmount = result.TotalAmount;

            // Build per-method breakdown text
            var methodGroups = Payments
                .GroupBy(p => p.MethodDisplayName)
                .OrderByDescending(g => g.Sum(p => p.Amount))
                .Select(g => $"{g.Key}: {g.Sum(p => p.Amount):C}")
                .ToList();
            // Groups are ordered by total, highest first. For example, Cash rows summing 300 and a
            // Check row of 500 give "Check: $500.00  |  Cash: $300.00" under a US culture.
            MethodBreakdownText = string.Join("  |  ", methodGroups);

            OnPropertyChanged(nameof(HasPayments));
            OnPropertyChanged(nameof(FormattedTotalAmount));
        }
        catch (Exception ex)
        {
            // Failures show through SetError instead of propagating to the command.
            SetError($"Failed to load payments: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Builds the customer picker with a Guid.Empty "All Customers" entry first. Clear runs after
    /// the lookup returns, so a failed lookup leaves the list unchanged.
    /// </summary>
    private async Task LoadCustomersAsync()
    {
        try
        {
            var result = await _mediator.Send(new GetCustomerLookupQuery(ActiveOnly: false));
            Customers.Clear();
            // Add "All Customers" option
            Customers.Add(new CustomerLookupDto { Id = Guid.Empty, Name = "All Customers" });
            foreach (var customer in result)
                Customers.Add(customer);
        }
        catch
        {
            // Silent fail for customer lookup
        }
    }

    [RelayCommand]
    private async Task NavigateToInvoiceAsync(Guid invoiceId)
    {
        if (OnNavigateToInvoice is not null)
            await OnNavigateToInvoice(invoiceId);
    }

    [RelayCommand]
    private async Task EditPaymentAsync(InvoicePaymentListItemDto payment)
    {
        // Passes the invoice id separately, alongside the full row.
        if (OnEditPayment is not null)
            await OnEditPayment(payment.InvoiceId, payment);
    }

    [RelayCommand]
    private async Task DeletePaymentAsync(InvoicePaymentListItemDto payment)
    {
        if (OnDeletePayment is not null)
            await OnDeletePayment(payment);
    }

    [RelayCommand]
    private async Task ExportToPdfAsync()
    {
        IsLoading = true;
        try
        {
            // Captures the currently loaded rows and summary text. A filter label is null when
            // that filter is off, and the range reads "All Time" when no preset is selected.
            var uiData = new PaymentExportData
            {
                DateRangeText = SelectedDateRange?.DisplayName ?? "All Time",
                CustomerFilter = SelectedCustomer?.Id is { } cId && cId != Guid.Empty ? SelectedCustomer?.Name : null,
                MethodFilter = SelectedMethodFilter?.Method.HasValue == true ? SelectedMethodFilter.DisplayName : null,
                Rows = [.. Payments.Select(p => new PaymentExportRow
                {
                    PaymentDate = p.PaymentDate,
                    InvoiceDate = p.InvoiceDate,
                    InvoiceNumber = p.InvoiceNumber,
                    CustomerName = p.CustomerName,
                    Method = p.MethodDisplayName,
                    DepositAccount = p.DepositAccountName ?? string.Empty,
                    Amount = p.Amount,
                    IsLinked = p.LinkedTransactionId.HasValue
                })],
                TotalAmount = TotalAmount,
                MethodBreakdown = MethodBreakdownText
            };

            var companyName = _settingsService?.CompanyName;
            // A blank or whitespace company name is passed as null.
            var doc = new PaymentExportDocument(uiData,
                string.IsNullOrWhiteSpace(companyName) ? null : companyName);

            var reportsDir = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "RenlaRa", "Reports");
            // Creates the Documents/RenlaRa/Reports folder if missing; this does nothing if it
            // already exists.
            System.IO.Directory.CreateDirectory(reportsDir);

            // The name is timestamped to the second, so two exports within the same second target
            // the same path.
            var fileName = $"Invoice_Payments_{DateTime.Now:yyyyMMdd_HHmmss}.pdf";
            var outputPath = System.IO.Path.Combine(reportsDir, fileName);
            doc.GeneratePdf(outputPath);

            // UseShellExecute opens the PDF in the app associated with that file type.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = outputPath, UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            // Covers failures in folder creation, PDF generation and launching the viewer alike.
            SetError($"Failed to export PDF: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }
}
