/*
 * Shows an accounts-receivable aging report. LoadReportDataAsync sends a query for the as-of date
 * through the mediator and keeps the returned report. It copies the report's customer breakdown
 * and invoice list into observable collections, then raises change notifications for the computed
 * totals and percentages. Changing the as-of date starts a reload, while choosing a customer
 * refilters invoices from the stored report without a new query. Sorting, CSV export and PDF
 * generation work from the customer and invoice collections, so exports follow the rows' current
 * order.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Invoices.DTOs;
using RenlaRa.Application.Invoices.Queries.GetARAgingReport;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Reporting;
using RenlaRa.Desktop.Services.Reporting.Documents;
using RenlaRa.Application.Export.Models;

namespace RenlaRa.Desktop.ViewModels.Reports;

/// <summary>
/// ViewModel for the Accounts Receivable Aging report.
/// </summary>
public partial class ARAgingReportViewModel : ReportViewModelBase, INavigationAware
{
    /// <summary>
    /// The settings and cache services are optional and go straight to the base class; the title is
    /// set here, before any load.
    /// </summary>
    public ARAgingReportViewModel(
        IMediator mediator,
        INavigationService navigationService,
        IDesktopSettingsService? settingsService = null,
        ICacheInvalidationService? cacheInvalidationService = null)
        : base(mediator, navigationService, settingsService, cacheInvalidationService)
    {
        ReportTitle = "Accounts Receivable Aging";
    }

    #region Additional Properties

    /// <summary>
    /// A null date falls back to today for the query, the subtitle and the CSV file name, but
    /// GeneratePdfBytes returns null instead.
    /// </summary>
    [ObservableProperty]
    private DateTime? _asOfDate = DateTime.Today;

    /// <summary>
    /// Assigned only by LoadReportDataAsync; the customer filter reads its full invoice list, so
    /// clearing the filter can restore every invoice.
    /// </summary>
    [ObservableProperty]
    private ARAgingReportDto? _report;

    [ObservableProperty]
    private bool _showInvoiceDetails;

    [ObservableProperty]
    private ARAgingCustomerDto? _selectedCustomer;

    public ObservableCollection<ARAgingCustomerDto> Customers { get; } = [];
    public ObservableCollection<ARAgingInvoiceDto> Invoices { get; } = [];

    /// <summary>
    /// Only the as-of date drives this report, so the base class's date-range, business-type and
    /// tag filters are hidden.
    /// </summary>
    public override bool ShowDateRangeFilter => false;
    public override bool ShowBusinessTypeFilter => false;
    public override bool ShowTagFilter => false;

    /// <summary>
    /// These computed properties raise no change events of their own; LoadReportDataAsync and
    /// FilterInvoicesByCustomer raise them by name.
    /// </summary>
    public bool HasReport => Report != null;
    public bool HasCustomers => Customers.Count > 0;
    public bool HasInvoices => Invoices.Count > 0;
    public string FormattedTotalOutstanding => FormatProvider.FormatCurrency(Report?.TotalOutstanding ?? 0);
    public string FormattedTotalCurrent => FormatProvider.FormatCurrency(Report?.TotalCurrent ?? 0);
    public string FormattedTotal1To30 => FormatProvider.FormatCurrency(Report?.Total1To30Days ?? 0);
    public string FormattedTotal31To60 => FormatProvider.FormatCurrency(Report?.Total31To60Days ?? 0);
    public string FormattedTotal61To90 => FormatProvider.FormatCurrency(Report?.Total61To90Days ?? 0);
    public string FormattedTotalOver90 => FormatProvider.FormatCurrency(Report?.TotalOver90Days ?? 0);

    /// <summary>
    /// A null report makes the lifted comparison false, and a zero total avoids dividing by zero;
    /// both give 0. The decimal ratio is cast to double and scaled, so a current total of 2500 out
    /// of 10000 gives 25.
    /// </summary>
    public double PercentCurrent => Report?.TotalOutstanding > 0 ?
        (double)(Report.TotalCurrent / Report.TotalOutstanding) * 100 : 0;
    public double Percent1To30 => Report?.TotalOutstanding > 0 ?
        (double)(Report.Total1To30Days / Report.TotalOutstanding) * 100 : 0;
    public double Percent31To60 => Report?.TotalOutstanding > 0 ?
        (double)(Report.Total31To60Days / Report.TotalOutstanding) * 100 : 0;
    public double Percent61To90 => Report?.TotalOutstanding > 0 ?
        (double)(Report.Total61To90Days / Report.TotalOutstanding) * 100 : 0;
    public double PercentOver90 => Report?.TotalOutstanding > 0 ?
        (double)(Report.TotalOver90Days / Report.TotalOutstanding) * 100 : 0;

    #endregion

    #region Data Loading

    public void OnNavigatedTo(object? parameter)
    {
        // Loading runs without being awaited, so navigation returns at once; the parameter is
        // ignored.
        _ = InitializeAsync();
    }

    public void OnNavigatedFrom()
    {
    }

    protected override async Task LoadReportDataAsync()
    {
        // Load Report
        var query = new GetARAgingReportQuery(AsOfDate ?? DateTime.Today);
        Report = await Mediator.Send(query);

        // Load Customers
        Customers.Clear();
        // Clearing before refilling keeps a reload from duplicating rows.
        foreach (var c in Report.CustomerBreakdown) Customers.Add(c);

        // Load Invoices
        Invoices.Clear();
        foreach (var i in Report.Invoices) Invoices.Add(i);

        // Notify UI
        OnPropertyChanged(nameof(HasReport));
        OnPropertyChanged(nameof(HasCustomers));
        OnPropertyChanged(nameof(HasInvoices));
        OnPropertyChanged(nameof(FormattedTotalOutstanding));
        OnPropertyChanged(nameof(FormattedTotalCurrent));
        OnPropertyChanged(nameof(FormattedTotal1To30));
        OnPropertyChanged(nameof(FormattedTotal31To60));
        OnPropertyChanged(nameof(FormattedTotal61To90));
        OnPropertyChanged(nameof(FormattedTotalOver90));
        OnPropertyChanged(nameof(PercentCurrent));
        OnPropertyChanged(nameof(Percent1To30));
        OnPropertyChanged(nameof(Percent31To60));
        OnPropertyChanged(nameof(Percent61To90));
        OnPropertyChanged(nameof(PercentOver90));
    }

    protected override void UpdateReportSubtitle()
    {
        // Prints the full month name, day and four-digit year, formatted with the current culture.
        ReportSubtitle = $"As of {AsOfDate ?? DateTime.Today:MMMM d, yyyy}";
    }

    private void FilterInvoicesByCustomer()
    {
        // Before the first load there is nothing to filter.
        if (Report == null) return;

        Invoices.Clear();

        // No selection means every invoice; otherwise invoices are matched on CustomerId.
        var filtered = SelectedCustomer == null
            ? Report.Invoices
            : Report.Invoices.Where(i => i.CustomerId == SelectedCustomer.CustomerId);

        foreach (var invoice in filtered) Invoices.Add(invoice);
        OnPropertyChanged(nameof(HasInvoices));
    }

    [RelayCommand]
    private void ToggleInvoiceDetails()
    {
        ShowInvoiceDetails = !ShowInvoiceDetails;
    }

    protected override void ApplyCurrentSort()
    {
        // Both grids share one SortColumn, so a column that only one grid knows falls back in the
        // other: sorting by Total orders invoices by DaysPastDue, and sorting by DueDate orders
        // customers by name.
        SortCollection(Customers, SortColumn, SortAscending,
            (item, col) => col switch
            {
                "CustomerName" => item.CustomerName,
                "Current" => item.Current,
                "Days1To30" => item.Days1To30,
                "Days31To60" => item.Days31To60,
                "Days61To90" => item.Days61To90,
                "Over90Days" => item.Over90Days,
                "Total" => item.Total,
                _ => item.CustomerName
            },
            items => items.OrderByDescending(x => x.Total));

        SortCollection(Invoices, SortColumn, SortAscending,
            (item, col) => col switch
            {
                "InvoiceNumber" => item.InvoiceNumber,
                "CustomerName" => item.CustomerName,
                "DueDate" => item.DueDate,
                "AmountDue" => item.AmountDue,
                "AgingBucket" => item.AgingBucket,
                "DaysPastDue" => item.DaysPastDue,
                _ => item.DaysPastDue
            },
            items => items.OrderByDescending(x => x.DaysPastDue));
    }

    /// <summary>
    /// Passing no column and a key selector that returns null leaves only the final delegate's
    /// ordering: customers by largest total and invoices by most days past due.
    /// </summary>
    protected override void RestoreDefaultSort()
    {
        SortCollection(Customers, null, true,
            (_, _) => null,
            items => items.OrderByDescending(x => x.Total));

        SortCollection(Invoices, null, true,
            (_, _) => null,
            items => items.OrderByDescending(x => x.DaysPastDue));
    }

    [RelayCommand]
    private void ClearCustomerFilter()
    {
        // Setting null fires OnSelectedCustomerChanged, which puts every invoice back into the
        // list.
        SelectedCustomer = null;
    }

    [RelayCommand]
    private void ViewInvoice(ARAgingInvoiceDto invoice)
    {
        // The invoice id is passed as the navigation parameter, and nothing happens when there is
        // no navigation service.
        NavigationService?.NavigateTo("InvoiceDetail", invoice.InvoiceId);
    }

    #endregion

    #region Events

    /// <summary>
    /// This is the generated hook for AsOfDate; each change starts a reload that is not awaited.
    /// </summary>
    partial void OnAsOfDateChanged(DateTime? value)
    {
        _ = RefreshDataAsync();
    }

    partial void OnSelectedCustomerChanged(ARAgingCustomerDto? value)
    {
        FilterInvoicesByCustomer();
    }

    #endregion

    #region Export Implementation

    /// <summary>
    /// Only CSV is built here, and only when a report is loaded; other formats, or CSV without a
    /// report, go to the base export.
    /// </summary>
    protected override async Task PerformExportAsync(ExportFormat format)
    {
        if (format == ExportFormat.Csv && Report != null)
        {
            var csv = new System.Text.StringBuilder();
            csv.AppendLine($"Accounts Receivable Aging Report - As of {AsOfDate ?? DateTime.Today:MMMM d, yyyy}");
            csv.AppendLine();
            csv.AppendLine("Summary");
            // Invariant formatting keeps a period as the decimal separator, so a comma-decimal
            // culture cannot split a number into two columns; F2 turns 1234.5 into 1234.50.
            csv.AppendLine(FormattableString.Invariant($"Total Outstanding,{Report.TotalOutstanding:F2}"));
            csv.AppendLine(FormattableString.Invariant($"Current,{Report.TotalCurrent:F2}"));
            csv.AppendLine(FormattableString.Invariant($"1-30 Days,{Report.Total1To30Days:F2}"));
            csv.AppendLine(FormattableString.Invariant($"31-60 Days,{Report.Total31To60Days:F2}"));
            csv.AppendLine(FormattableString.Invariant($"61-90 Days,{Report.Total61To90Days:F2}"));
            csv.AppendLine(FormattableString.Invariant($"Over 90 Days,{Report.TotalOver90Days:F2}"));
            csv.AppendLine();
            csv.AppendLine("Customer,Total Outstanding,Current,1-30 Days,31-60 Days,61-90 Days,Over 90 Days");

            foreach (var customer in Customers)
            {
                // Doubling embedded quotes and wrapping the name in quotes keeps a name with
                // commas in one field; a null name becomes an empty quoted field.
                var name = customer.CustomerName?.Replace("\"", "\"\"");
                csv.AppendLine(FormattableString.Invariant($"\"{name}\",{customer.Total:F2},{customer.Current:F2},{customer.Days1To30:F2},{customer.Days31To60:F2},{customer.Days61To90:F2},{customer.Over90Days:F2}"));
            }

            // CreateDirectory does nothing when the folder already exists.
            var reportsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "RenlaRa", "Reports");
            Directory.CreateDirectory(reportsFolder);
            // The name carries only the as-of date, so exporting the same date again overwrites
            // the earlier file.
            var fileName = $"AR_Aging_{AsOfDate ?? DateTime.Today:yyyyMMdd}.csv";
            var filePath = Path.Combine(reportsFolder, fileName);

            await File.WriteAllTextAsync(filePath, csv.ToString());

            // Shell execute opens the CSV in whichever application the system associates with the
            // extension.
            Process.Start(new ProcessStartInfo
            {
                FileName = filePath,
                UseShellExecute = true
            });
        }
        else
        {
            await base.PerformExportAsync(format);
        }
    }

    #endregion

    #region PDF Generation

    protected override byte[]? GeneratePdfBytes()
    {
        if (Report == null || AsOfDate == null)
            return null;

        // Bucket totals come from the report rather than being summed from the rows. Each
        // customer's Total is not copied across.
        var reportData = new ARAgingReportData
        {
            Title = "Accounts Receivable Aging",
            AsOfDate = AsOfDate.Value,
            Customers = Customers.Select(c => new CustomerAgingData
            {
                CustomerName = c.CustomerName,
                Current = c.Current,
                Days1To30 = c.Days1To30,
                Days31To60 = c.Days31To60,
                Days61To90 = c.Days61To90,
                Over90Days = c.Over90Days
            }).ToList(),
            Totals = new AgingBucketTotals
            {
                Current = Report.TotalCurrent,
                Days1To30 = Report.Total1To30Days,
                Days31To60 = Report.Total31To60Days,
                Days61To90 = Report.Total61To90Days,
                Over90Days = Report.TotalOver90Days
            }
        };

        // ReportCompanyName comes from the base class and is passed to the document alongside the
        // data.
        var doc = new ARAgingReportDocument(reportData, ReportCompanyName);
        return doc.GeneratePdf();
    }

    #endregion
}
