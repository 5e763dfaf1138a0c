/*
 * Loads a marketplace health check through MediatR and copies its results into observable
 * collections for the view to bind to. The same collections are then used to build a PDF report,
 * which can be exported or shown in print preview. LoadDataAsync sends the health-check query and
 * then an insights query capped at five items, with IsLoading set around the work and failures
 * reported through SetError. GeneratePdfBytes needs a loaded CheckResult, so export and print
 * produce nothing before a successful load.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Application.Marketplace.Queries.GetHealthCheck;
using RenlaRa.Application.Marketplace.Queries.GetMarketplaceInsights;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Reporting.Documents;

namespace RenlaRa.Desktop.ViewModels.Marketplace;

public partial class MarketplaceHealthCheckViewModel : ViewModelBase
{
    private readonly IMediator _mediator;

    /// <summary>
    /// These collections are get-only and are cleared and refilled in place on each load, so
    /// bindings keep the same instances.
    /// </summary>
    public ObservableCollection<HealthCheckScoreDto> Scores { get; } = new();
    public ObservableCollection<ClearingAccountBalanceDto> ClearingBalances { get; } = new();
    public ObservableCollection<FbaReimbursementDto> Reimbursements { get; } = new();
    public ObservableCollection<SettlementGapDto> SettlementGaps { get; } = new();
    public ObservableCollection<ReconciliationStatusDto> UnmatchedSettlements { get; } = new();
    public ObservableCollection<FeeAnomalyDto> FeeAnomalies { get; } = new();
    public ObservableCollection<MarketplaceInsightDto> Insights { get; } = new();

    [ObservableProperty] private bool _isSortEnabled = true;
    [ObservableProperty] private HealthCheckResultDto? _checkResult;
    [ObservableProperty] private bool _hasData;
    [ObservableProperty] private int _unmappedFeeCount;

    public MarketplaceHealthCheckViewModel(IMediator mediator)
    {
        _mediator = mediator;
    }

    public void Initialize()
    {
        // The returned task is discarded. Exceptions inside LoadDataAsync's try block are reported
        // through SetError rather than rethrown to this caller.
        _ = LoadDataAsync();
    }

    [RelayCommand]
    private async Task LoadDataAsync()
    {
        IsLoading = true;
        ClearError();

        try
        {
            var result = await _mediator.Send(new GetHealthCheckQuery());
            CheckResult = result.Result;
            UnmappedFeeCount = result.UnmappedFeeCount;

            Scores.Clear();
            foreach (var score in result.Result.Scores) Scores.Add(score);

            ClearingBalances.Clear();
            foreach (var balance in result.ClearingBalances) ClearingBalances.Add(balance);

            Reimbursements.Clear();
            foreach (var r in result.UncategorizedReimbursements) Reimbursements.Add(r);

            SettlementGaps.Clear();
            foreach (var gap in result.SettlementGaps) SettlementGaps.Add(gap);

            UnmatchedSettlements.Clear();
            foreach (var status in result.UnmatchedSettlements) UnmatchedSettlements.Add(status);

            FeeAnomalies.Clear();
            foreach (var a in result.FeeAnomalies) FeeAnomalies.Add(a);

            // The insights query runs only after the health-check collections are refilled. If it
            // throws, those collections keep the new data, but Insights and HasData keep their
            // previous values.
            var insightsResult = await _mediator.Send(new GetMarketplaceInsightsQuery { MaxInsights = 5 });
            Insights.Clear();
            foreach (var i in insightsResult.Insights) Insights.Add(i);
            // HasData looks only at Scores. A load with zero scores but some clearing balances
            // still sets HasData to false.
            HasData = Scores.Count > 0;
        }
        catch (Exception ex)
        {
            SetError($"Failed to load health check data: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    // ===== Export & print support =====

    private byte[]? GeneratePdfBytes()
    {
        // CheckResult is set only by a successful load. Before that, this returns null, and
        // ExportToPdfAsync reports "PDF generation failed".
        if (CheckResult is null) return null;

        // The report is built from the bound collections, not from CheckResult's own lists, so it
        // matches what was last loaded. Reimbursements and Insights are not included in it.
        var reportData = new MarketplaceHealthCheckReportData
        {
            CheckedAt = CheckResult.CheckedAt,
            Scores = Scores.Select(s => new HealthCheckScoreData
            {
                CheckName = s.CheckName,
                Status = s.Status,
                Summary = s.Summary,
            }).ToList(),
            ClearingBalances = ClearingBalances.Select(b => new ClearingBalanceData
            {
                AccountName = b.AccountName,
                Balance = b.Balance,
            }).ToList(),
            SettlementGaps = SettlementGaps.Select(g => new SettlementGapData
            {
                PlatformName = g.PlatformName,
                AvgIntervalDays = g.AverageIntervalDays,
                LastReceived = g.LastReceived,
                DaysSinceLast = g.DaysSinceLast,
                Status = g.Status,
            }).ToList(),
            FeeAnomalies = FeeAnomalies.Select(a => new FeeAnomalyData
            {
                SettlementId = a.SettlementId,
                DepositDate = a.DepositDate,
                FeeRatio = a.FeeRatio,
                AverageRatio = a.AverageRatio,
                Deviation = a.Deviation,
            }).ToList(),
            UnmatchedSettlements = UnmatchedSettlements.Select(s => new UnmatchedSettlementData
            {
                SettlementId = s.SettlementId,
                AccountName = s.AccountName,
                DepositDate = s.DepositDate,
                NetPayout = s.NetPayout,
            }).ToList(),
        };
        var doc = new MarketplaceHealthCheckReportDocument(reportData);
        return doc.GeneratePdf();
    }

    [RelayCommand]
    private async Task ExportToPdfAsync()
    {
        try
        {
            var bytes = GeneratePdfBytes();
            if (bytes is null || bytes.Length == 0)
            {
                SetError("PDF generation failed");
                return;
            }

            // The PDF is saved under the user's Documents folder in RenlaRa/Reports.
            var baseDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                "RenlaRa", "Reports");
            // Creates the Documents/RenlaRa/Reports folder on first export; this call does nothing
            // if it already exists.
            Directory.CreateDirectory(baseDir);
            // The timestamp uses local time to the second. Two exports within the same second map
            // to the same path, and WriteAllBytesAsync overwrites the earlier file.
            var fileName = $"Marketplace_Health_Check_{DateTime.Now:yyyyMMdd_HHmmss}.pdf";
            var filePath = Path.Combine(baseDir, fileName);
            await File.WriteAllBytesAsync(filePath, bytes);

            // UseShellExecute lets the operating system open the PDF in its default viewer.
            // Without it, Process.Start would try to run the file as a program.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = filePath,
                UseShellExecute = true,
            });
        }
        catch (Exception ex)
        {
            SetError($"Failed to export PDF: {ex.Message}");
        }
    }

    [RelayCommand]
    private async Task PrintAsync()
    {
        try
        {
            // A null result from the service lookup is treated as the print service being
            // unavailable.
            var printService = App.GetService<IPrintService>();
            if (printService is null)
            {
                SetError("Print service not available");
                return;
            }

            var doc = new PrintableDocument
            {
                Title = "Marketplace Health Check",
                DefaultOrientation = PageOrientation.Portrait,
                DefaultPaperSize = PaperSize.Letter,
                DateRangeText = CheckResult != null ? $"Checked {CheckResult.CheckedAt:g}" : "",
                IncludePageNumbers = true,
                PdfGenerator = GeneratePdfBytes,
            };

            await printService.ShowPrintPreviewAsync(doc, App.MainWindow);
        }
        catch (Exception ex)
        {
            // Errors from the print preview call are reported through SetError, the same way as
            // load and export failures.
            SetError($"Print failed: {ex.Message}");
        }
    }
}
