/*
 * Drives the profitability screen. The load command sends a report query for the chosen dates
 * through the mediator, keeps the result in Report, then copies each report list into an
 * observable collection for binding. Export and print act on the last loaded report and do nothing
 * until one exists. Source generators turn the underscore fields into notifying properties and the
 * Async methods into commands.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Application.Marketplace.Queries;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Desktop.ViewModels.Marketplace;

public partial class MarketplaceProfitabilityViewModel(
    IMediator mediator,
    IMarketplaceDataService dataService,
    IPrintService printService,
    IFileDialogService fileDialogService) : ObservableObject
{
    [ObservableProperty]
    private DateTime? _startDate;

    [ObservableProperty]
    private DateTime? _endDate;

    [ObservableProperty]
    private ProfitabilityReportDto? _report;

    [ObservableProperty]
    private bool _hasData;

    public ObservableCollection<WaterfallStepDto> WaterfallSteps { get; } = [];
    public ObservableCollection<ChannelProfitabilityDto> Channels { get; } = [];
    public ObservableCollection<ReturnImpactDto> ReturnImpact { get; } = [];

    public ObservableCollection<SkuProfitabilityDto> SkuProfitability { get; } = [];

    [ObservableProperty]
    private bool _isSortEnabled;

    [RelayCommand]
    private async Task LoadReportAsync()
    {
        // Null dates are passed through unchanged; the query handler decides how an open range is
        // treated.
        Report = await mediator.Send(new GetProfitabilityReportQuery(StartDate, EndDate));
        // HasData reflects only whether a report came back, not whether its lists have rows.
        HasData = Report != null;
        // Clearing before refilling stops rows from an earlier load from lingering; a null report
        // leaves every collection empty.
        WaterfallSteps.Clear();
        if (Report?.WaterfallSteps != null)
            foreach (var step in Report.WaterfallSteps)
                WaterfallSteps.Add(step);

        Channels.Clear();
        if (Report?.Channels != null)
            foreach (var channel in Report.Channels)
                Channels.Add(channel);

        ReturnImpact.Clear();
        if (Report?.ReturnImpact != null)
            foreach (var impact in Report.ReturnImpact)
                ReturnImpact.Add(impact);


        SkuProfitability.Clear();
        if (Report?.SkuProfitability != null)
            foreach (var sku in Report.SkuProfitability)
                SkuProfitability.Add(sku);
    }

    [RelayCommand]
    private async Task ExportToCsvAsync()
    {
        // Without a loaded report there is nothing to export.
        if (Report == null) return;
        var path = await fileDialogService.SaveFileAsync("Export Profitability to CSV", "profitability_report.csv");
        // A null path from the dialog skips the export, so no file is written.
        if (path != null)
        {
            dataService.ExportCsv(Report, path);
        }
    }

    [RelayCommand]
    private async Task ExportToPdfAsync()
    {
        if (Report == null) return;
        var path = await fileDialogService.SaveFileAsync("Export Profitability to PDF", "profitability_report.pdf");
        if (path != null)
        {
            // Same flow as the CSV export, but writes the two-page PDF layout.
            dataService.ExportTwoPageProfitabilityPdf(Report, path);
        }
    }

    [RelayCommand]
    private async Task PrintAsync()
    {
        if (Report == null) return;
        // Prints the report as last loaded, so date changes made since then only show after
        // reloading.
        await printService.PrintAsync(Report);
    }
}
