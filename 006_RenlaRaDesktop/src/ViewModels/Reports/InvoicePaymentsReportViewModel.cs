/*
 * Shows invoice payments for the selected date range and can export them. LoadReportDataAsync
 * sends one GetInvoicePaymentsReportQuery through MediatR, stores the result in Report, and
 * rebuilds three bound collections from it. The method breakdown and customer groups are copied as
 * they are. FlattenedPayments joins every group's payments into one list that the sort overrides
 * reorder. CSV export is written here from Report and the collections, and every other format goes
 * to the base class.
 */
using System.Collections.ObjectModel;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using MediatR;

using RenlaRa.Application.Invoices.DTOs;
using RenlaRa.Application.Invoices.Queries.GetInvoicePaymentsReport;
using RenlaRa.Desktop.Services;
using RenlaRa.Application.Export.Models;

namespace RenlaRa.Desktop.ViewModels.Reports;

public partial class InvoicePaymentsReportViewModel : ReportViewModelBase, INavigationAware
{
    /// <summary>
    /// Holds the last loaded report; until a load finishes it is null and the summary strings show
    /// zero values.
    /// </summary>
    [ObservableProperty]
    private InvoicePaymentsReportDto? _report;

    /// <summary>
    /// The customer group currently picked in the view, or null when none is picked.
    /// </summary>
    [ObservableProperty]
    private CustomerPaymentGroupDto? _selectedCustomerGroup;

    public override bool ShowBusinessTypeFilter => false;
    public override bool ShowTagFilter => false;

    public bool HasReport => Report != null;
    public bool HasMethodBreakdown => MethodBreakdown.Count > 0;
    public bool HasCustomerGroups => CustomerGroups.Count > 0;

    public string FormattedTotalAmount => FormatProvider.FormatCurrency(Report?.TotalAmount ?? 0);
    public string FormattedAverageAmount => FormatProvider.FormatCurrency(Report?.AverageAmount ?? 0);
    /// <summary>
    /// N0 adds group separators and drops decimals, so a count of 1234 is shown as "1,234" under an
    /// English culture.
    /// </summary>
    public string TotalCountText => $"{Report?.TotalCount ?? 0:N0}";

    public ObservableCollection<PaymentMethodBreakdownDto> MethodBreakdown { get; } = [];
    public ObservableCollection<CustomerPaymentGroupDto> CustomerGroups { get; } = [];
    /// <summary>
    /// Holds every payment of every customer group in a single list, so it can be sorted across
    /// customers.
    /// </summary>
    public ObservableCollection<InvoicePaymentListItemDto> FlattenedPayments { get; } = [];

    public InvoicePaymentsReportViewModel(
        IMediator mediator,
        INavigationService navigationService,
        IDesktopSettingsService? settingsService = null,
        ICacheInvalidationService? cacheInvalidationService = null)
        : base(mediator, navigationService, settingsService, cacheInvalidationService)
    {
        ReportTitle = "Invoice Payments";
    }

    public void OnNavigatedTo(object? parameter)
    {
        // The returned task is discarded, so navigation returns without waiting for the report to
        // load.
        _ = InitializeAsync();
    }

    public void OnNavigatedFrom()
    {
    }

    protected override async Task LoadReportDataAsync()
    {
        var query = new GetInvoicePaymentsReportQuery(StartDate, EndDate);
        var result = await Mediator.Send(query);

        Report = result;

        // The collections are cleared and refilled rather than replaced, because their getters are
        // read-only and bindings keep the same instances.
        MethodBreakdown.Clear();
        foreach (var method in Report.MethodBreakdown)
            MethodBreakdown.Add(method);

        CustomerGroups.Clear();
        FlattenedPayments.Clear();
        foreach (var group in Report.CustomerGroups)
        {
            CustomerGroups.Add(group);
            foreach (var payment in group.Payments)
                FlattenedPayments.Add(payment);
        }

        // These properties are computed from Report and the collection counts, so the view is told
        // to read them again after each load.
        OnPropertyChanged(nameof(HasReport));
        OnPropertyChanged(nameof(HasMethodBreakdown));
        OnPropertyChanged(nameof(HasCustomerGroups));
        OnPropertyChanged(nameof(FormattedTotalAmount));
        OnPropertyChanged(nameof(FormattedAverageAmount));
        OnPropertyChanged(nameof(TotalCountText));
    }

    protected override void ApplyCurrentSort()
    {
        // Unknown column names fall back to customer name, and a null reference number becomes an
        // empty string so it still has a sort key.
        SortCollection(FlattenedPayments, SortColumn, SortAscending, (item, col) => col switch
        {
            "CustomerName" => item.CustomerName,
            "PaymentDate" => item.PaymentDate,
            "InvoiceNumber" => item.InvoiceNumber,
            "MethodDisplayName" => item.MethodDisplayName,
            "ReferenceNumber" => item.ReferenceNumber ?? string.Empty,
            "Amount" => item.Amount,
            _ => item.CustomerName
        }, items => items.OrderBy(x => x.CustomerName).ThenBy(x => x.PaymentDate));
    }

    protected override void RestoreDefaultSort()
    {
        // With a null column and no key, only the ordering by customer name and then payment date
        // is supplied.
        SortCollection(FlattenedPayments, null, true, (_, _) => null, items => items.OrderBy(x => x.CustomerName).ThenBy(x => x.PaymentDate));
    }

    [RelayCommand]
    private void SelectCustomerGroup(CustomerPaymentGroupDto? group)
    {
        // Acts as a toggle: picking the group that is already selected clears the selection back
        // to null.
        SelectedCustomerGroup = SelectedCustomerGroup == group ? null : group;
    }

    protected override async Task PerformExportAsync(ExportFormat format)
    {
        // Only a CSV export with a loaded report is built here; anything else falls through to the
        // base export.
        if (format == ExportFormat.Csv && Report != null)
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine($"Invoice Payments Report - {StartDate:MMMM d, yyyy} to {EndDate:MMMM d, yyyy}");
            sb.AppendLine();

            sb.AppendLine("Summary");
            sb.AppendLine($"Total Payments,{Report.TotalCount}");
            sb.AppendLine($"Total Amount,{Report.TotalAmount:F2}");
            sb.AppendLine($"Average Amount,{Report.AverageAmount:F2}");
            sb.AppendLine();

            sb.AppendLine("Method Breakdown");
            sb.AppendLine("Method,Count,Amount");
            foreach (var method in MethodBreakdown)
                sb.AppendLine($"\"{method.MethodName}\",{method.Count},{method.Amount:F2}");
            sb.AppendLine();

            sb.AppendLine("Customer Breakdown");
            sb.AppendLine("Customer,Invoice,Date,Amount,Method,Reference");
            // Rows follow the group order of the report, not the current sort of
            // FlattenedPayments.
            foreach (var group in CustomerGroups)
            {
                foreach (var payment in group.Payments)
                {
                    sb.AppendLine($"\"{payment.CustomerName}\",\"{payment.InvoiceNumber}\",{payment.PaymentDate:MM/dd/yyyy},{payment.Amount:F2},\"{payment.MethodDisplayName}\",\"{payment.ReferenceNumber}\"");
                }
            }

            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "RenlaRa", "Reports");
            // CreateDirectory does nothing when the folder already exists. A second export of the
            // same date range overwrites the earlier file.
            Directory.CreateDirectory(folder);
            var fileName = $"Invoice_Payments_{StartDate:yyyyMMdd}_{EndDate:yyyyMMdd}.csv";
            var filePath = Path.Combine(folder, fileName);
            await File.WriteAllTextAsync(filePath, sb.ToString());

            // UseShellExecute opens the new file in whatever program the system has associated
            // with .csv files.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = filePath, UseShellExecute = true });
        }
        else
        {
            await base.PerformExportAsync(format);
        }
    }
}
