/*
 * Loads marketplace fee trends for the selected period, platform and date mode through the
 * mediator and shows them as a summary plus observable collections, then exports that same data as
 * a PDF file, a print preview or a CSV file. Initialize and UpdateDateMode store the date mode and
 * start LoadDataAsync without awaiting it. LoadDataAsync replaces Summary, FeeCards and
 * PlatformComparison from one query and Insights from a second one. The export commands read
 * whatever those members hold from the last load, and recompute the period label from
 * SelectedPeriod and today's date each time.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Application.Marketplace.Queries.GetFeeTrends;
using RenlaRa.Application.Marketplace.Queries.GetMarketplaceInsights;
using RenlaRa.Domain.Marketplace;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

namespace RenlaRa.Desktop.ViewModels.Marketplace;

/// <summary>
/// ViewModel for the Fee Trends / Fee Breakdown report in the Marketplace Profitability Suite.
/// </summary>
public partial class MarketplaceFeeTrendsViewModel : ViewModelBase
{
    /// <summary>
    /// Sends both the fee trends query and the insights query.
    /// </summary>
    private readonly IMediator _mediator;
    /// <summary>
    /// Copied into every fee trends query; until Initialize runs it holds the enum's default value.
    /// </summary>
    private MarketplaceDateMode _dateMode;

    /// <summary>
    /// Gets the collection of fee category cards.
    /// </summary>
    public ObservableCollection<FeeTrendCardDto> FeeCards { get; } = [];

    /// <summary>
    /// Gets the collection of platform fee comparisons.
    /// </summary>
    public ObservableCollection<PlatformFeeComparisonDto> PlatformComparison { get; } = [];

    /// <summary>
    /// Gets the collection of marketplace insights.
    /// </summary>
    public ObservableCollection<MarketplaceInsightDto> Insights { get; } = [];

    /// <summary>
    /// Gets the collection of available period options.
    /// </summary>
    public ObservableCollection<string> PeriodOptions { get; } =
    [
        "Last month",
        "Last 3 months",
        "Last 6 months",
        "Last 12 months"
    ];

    /// <summary>
    /// Nothing is loaded here; Initialize must be called before the view shows any data.
    /// </summary>
    public MarketplaceFeeTrendsViewModel(IMediator mediator)
    {
        _mediator = mediator;
    }

    public void Initialize(MarketplaceDateMode dateMode)
    {
        _dateMode = dateMode;
        // The task is discarded; LoadDataAsync catches its own exceptions and reports them through
        // SetError.
        _ = LoadDataAsync();
    }

    /// <summary>
    /// Same steps as Initialize: any date mode change triggers a full reload, insights included.
    /// </summary>
    public void UpdateDateMode(MarketplaceDateMode dateMode)
    {
        _dateMode = dateMode;
        _ = LoadDataAsync();
    }

    /// <summary>
    /// The toolkit generates LoadDataCommand from this method, dropping the Async suffix.
    /// </summary>
    [RelayCommand]
    private async Task LoadDataAsync()
    {
        IsLoading = true;
        // Clears any earlier error first, so a successful reload does not leave an old message
        // showing.
        ClearError();

        try
        {
            // The range is computed against today's date at call time, not stored with the
            // results.
            var (periodStart, periodEnd) = GetDateRangeFromPeriod(SelectedPeriod);

            var query = new GetFeeTrendsQuery
            {
                PeriodStart = periodStart,
                PeriodEnd = periodEnd,
                Platform = SelectedPlatform,
                DateMode = _dateMode
            };

            var result = await _mediator.Send(query);

            // Summary is replaced before the collections, so it can briefly disagree with the
            // cards still on screen.
            Summary = result.Summary;

            // The collections are get-only, so they are cleared and refilled in place and the view
            // keeps the same bound instances.
            FeeCards.Clear();
            foreach (var card in result.FeeCards)
            {
                FeeCards.Add(card);
            }

            PlatformComparison.Clear();
            foreach (var platform in result.PlatformComparison)
            {
                PlatformComparison.Add(platform);
            }

            // Load insights
            var insightsQuery = new GetMarketplaceInsightsQuery
            {
                MaxInsights = 5
            };

            // Insights take only MaxInsights and ignore the period, platform and date mode. If
            // this call throws, the fee data above is already replaced but HasData keeps its
            // previous value.
            var insightsResult = await _mediator.Send(insightsQuery);

            Insights.Clear();
            foreach (var insight in insightsResult.Insights)
            {
                Insights.Add(insight);
            }

            // HasData depends only on FeeCards; platform rows or insights alone do not count as
            // data.
            HasData = FeeCards.Count > 0;
        }
        catch (Exception ex)
        {
            SetError($"Failed to load fee trends: {ex.Message}");
        }
        finally
        {
            // Runs on success and failure alike, so the loading state is always cleared.
            IsLoading = false;
        }
    }

    /// <summary>
    /// Converts a period name to a date range.
    /// </summary>
    private static (DateOnly Start, DateOnly End) GetDateRangeFromPeriod(string period)
    {
        var today = DateOnly.FromDateTime(DateTime.Today);
        // Any unrecognized text falls back to three months, the same as the default
        // SelectedPeriod. AddMonths clamps to the month's last day: if today is March 31, "Last
        // month" starts on the last day of February.
        var start = period switch
        {
            "Last month" => today.AddMonths(-1),
            "Last 3 months" => today.AddMonths(-3),
            "Last 6 months" => today.AddMonths(-6),
            "Last 12 months" => today.AddMonths(-12),
            _ => today.AddMonths(-3)
        };

        return (start, today);
    }

    /// <summary>
    /// Generates PDF bytes for the Fee Trends report.
    /// </summary>
    private byte[]? GeneratePdfBytes()
    {
        // With no summary or no cards there is nothing to render, and null is returned instead of
        // a document.
        if (Summary == null || FeeCards.Count == 0)
        {
            return null;
        }

        var (periodStart, periodEnd) = GetDateRangeFromPeriod(SelectedPeriod);

        // Copies each card and platform DTO field by field into the reporting types, so the
        // document works from a snapshot of the collections.
        var pdfData = new RenlaRa.Desktop.Services.Reporting.Documents.MarketplaceFeeTrendsReportData
        {
            PeriodLabel = $"{periodStart:MMM d, yyyy} - {periodEnd:MMM d, yyyy}",
            TotalFees = Summary.TotalFees,
            TotalGross = Summary.TotalGross,
            FeesAsPercentOfGross = Summary.FeesAsPercentOfGross,
            FeeCards = FeeCards.Select(c => new RenlaRa.Desktop.Services.Reporting.Documents.FeeTrendsCardData
            {
                FeeCategory = c.FeeCategory,
                CurrentPeriodTotal = c.CurrentPeriodTotal,
                PercentOfGross = c.PercentOfGross,
                PriorPeriodTotal = c.PriorPeriodTotal,
                ChangePercent = c.ChangePercent,
                TrendDirection = c.TrendDirection
            }).ToList(),
            PlatformComparisons = PlatformComparison.Select(p => new RenlaRa.Desktop.Services.Reporting.Documents.PlatformComparisonData
            {
                PlatformName = p.PlatformName,
                GrossSales = p.GrossSales,
                TotalFees = p.TotalFees,
                EffectiveFeeRate = p.EffectiveFeeRate,
                PriorEffectiveFeeRate = p.PriorEffectiveFeeRate,
                RateChangePercent = p.RateChangePercent
            }).ToList()
        };

        var doc = new RenlaRa.Desktop.Services.Reporting.Documents.MarketplaceFeeTrendsReportDocument(pdfData, null);
        return doc.GeneratePdf();
    }

    [RelayCommand]
    private async Task ExportToPdfAsync()
    {
        try
        {
            var pdfBytes = GeneratePdfBytes();
            // A null or empty result is both reported as a generation failure, without writing a
            // file.
            if (pdfBytes == null || pdfBytes.Length == 0)
            {
                SetError("PDF generation failed");
                return;
            }

            // Reports go to a RenlaRa\Reports folder under the user's Documents; CreateDirectory
            // does nothing if it already exists.
            var reportsDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                "RenlaRa", "Reports"
            );
            Directory.CreateDirectory(reportsDir);

            // The local timestamp in yyyyMMdd_HHmmss form gives exports made in different seconds
            // distinct file names.
            var fileName = $"Marketplace_Fee_Trends_{DateTime.Now:yyyyMMdd_HHmmss}.pdf";
            var filePath = Path.Combine(reportsDir, fileName);

            await File.WriteAllBytesAsync(filePath, pdfBytes);

            // UseShellExecute makes the operating system open the saved PDF with its default
            // handler.
            Process.Start(new ProcessStartInfo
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

    [RelayCommand]
    private async Task PrintAsync()
    {
        try
        {
            // Resolved at call time from the application's services; a null result is reported as
            // an error.
            var printService = App.GetService<RenlaRa.Desktop.Services.IPrintService>();
            if (printService == null)
            {
                SetError("Print service not available");
                return;
            }

            var (periodStart, periodEnd) = GetDateRangeFromPeriod(SelectedPeriod);

            // PdfGenerator is passed as a delegate, so the bytes are produced when the print
            // service calls it, and it receives null when there is no data.
            var doc = new RenlaRa.Desktop.Services.PrintableDocument
            {
                Title = "Marketplace Fee Trends",
                DefaultOrientation = RenlaRa.Desktop.Services.PageOrientation.Landscape,
                DefaultPaperSize = RenlaRa.Desktop.Services.PaperSize.Letter,
                DateRangeText = $"{periodStart:MMM d, yyyy} - {periodEnd:MMM d, yyyy}",
                IncludePageNumbers = true,
                PdfGenerator = GeneratePdfBytes
            };

            await printService.ShowPrintPreviewAsync(doc, App.MainWindow);
        }
        catch (Exception ex)
        {
            SetError($"Print failed: {ex.Message}");
        }
    }

    [RelayCommand]
    private async Task ExportToCsvAsync()
    {
        // Unlike the PDF export, missing data here returns silently with no error.
        if (Summary == null || FeeCards.Count == 0)
        {
            return;
        }

        try
        {
            var lifetime = Avalonia.Application.Current?.ApplicationLifetime
                as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;

            // The main window is only available under the classic desktop lifetime; otherwise the
            // export stops without a message.
            if (lifetime?.MainWindow is not { } mainWindow)
            {
                return;
            }

            var (periodStart, periodEnd) = GetDateRangeFromPeriod(SelectedPeriod);

            var files = await mainWindow.StorageProvider.SaveFilePickerAsync(new Avalonia.Platform.Storage.FilePickerSaveOptions
            {
                Title = "Export Fee Trends Report",
                SuggestedFileName = $"marketplace-fee-trends-{periodStart:yyyy-MM-dd}-to-{periodEnd:yyyy-MM-dd}.csv",
                FileTypeChoices =
                [
                    new Avalonia.Platform.Storage.FilePickerFileType("CSV files")
                    {
                        Patterns = ["*.csv"]
                    }
                ]
            });

            // A null result means the save dialog was cancelled.
            if (files is null)
            {
                return;
            }

            // The CSV text is built only after a target file has been chosen.
            var csv = BuildCsvContent();
            await using var stream = await files.OpenWriteAsync();
            // A StreamWriter using Encoding.UTF8 writes a byte order mark at the start of the
            // file.
            await using var writer = new StreamWriter(stream, Encoding.UTF8);
            await writer.WriteAsync(csv);

            ShowSuccess("Report exported successfully.", null);
        }
        catch (Exception ex)
        {
            SetError($"Failed to export: {ex.Message}");
        }
    }

    /// <summary>
    /// Writes three blocks separated by blank lines: the totals, one row per fee card, and one row
    /// per platform. Callers must make sure Summary is not null, since the code below relies on
    /// that.
    /// </summary>
    private string BuildCsvContent()
    {
        var sb = new StringBuilder();
        var (periodStart, periodEnd) = GetDateRangeFromPeriod(SelectedPeriod);

        sb.AppendLine($"Marketplace Fee Trends Report: {periodStart:yyyy-MM-dd} to {periodEnd:yyyy-MM-dd}");
        sb.AppendLine();

        // Numbers use the invariant culture, so decimals are written with a point and each value
        // stays in one CSV column.
        sb.AppendLine(CultureInfo.InvariantCulture, $"Total Fees,{Summary!.TotalFees:F2}");
        sb.AppendLine(CultureInfo.InvariantCulture, $"Total Gross,{Summary.TotalGross:F2}");
        sb.AppendLine(CultureInfo.InvariantCulture, $"Fees as % of Gross,{Summary.FeesAsPercentOfGross:F1}%");
        sb.AppendLine();

        sb.AppendLine("Fee Category,Current Period,% of Gross,Prior Period,Change %,Trend");
        foreach (var card in FeeCards)
        {
            // Missing prior totals or change values become empty cells, and the percent sign is
            // added only when a value exists; a change of 12.34 is written as 12.3%.
            sb.AppendLine(CultureInfo.InvariantCulture, $"{EscapeCsv(card.FeeCategory)},{card.CurrentPeriodTotal:F2},{card.PercentOfGross:F1}%,{card.PriorPeriodTotal?.ToString("F2", CultureInfo.InvariantCulture) ?? ""},{(card.ChangePercent.HasValue ? card.ChangePercent.Value.ToString("F1", CultureInfo.InvariantCulture) + "%" : "")},{card.TrendDirection}");
        }
        sb.AppendLine();

        sb.AppendLine("Platform,Gross Sales,Total Fees,Effective Rate,Prior Rate,Rate Change");
        foreach (var platform in PlatformComparison)
        {
            // Effective and prior rates use two decimals and the rate change uses one; each
            // missing value leaves an empty cell.
            sb.AppendLine(CultureInfo.InvariantCulture, $"{EscapeCsv(platform.PlatformName)},{platform.GrossSales:F2},{platform.TotalFees:F2},{platform.EffectiveFeeRate:F2}%,{(platform.PriorEffectiveFeeRate.HasValue ? platform.PriorEffectiveFeeRate.Value.ToString("F2", CultureInfo.InvariantCulture) + "%" : "")},{(platform.RateChangePercent.HasValue ? platform.RateChangePercent.Value.ToString("F1", CultureInfo.InvariantCulture) + "%" : "")}");
        }

        return sb.ToString();
    }

    /// <summary>
    /// A value containing a comma or a double quote is wrapped in quotes with inner quotes doubled:
    /// Ads, "promoted" becomes "Ads, ""promoted""". Other values are returned as they are.
    /// </summary>
    private static string EscapeCsv(string value)
    {
        if (value.Contains(',') || value.Contains('"'))
        {
            return $"\"{value.Replace("\"", "\"\"")}\"";
        }
        return value;
    }

    // --- Toggles ---
    [ObservableProperty]
    private bool _isSortEnabled = true;

    // --- Summary ---
    [ObservableProperty]
    private string _selectedPeriod = "Last 3 months";

    /// <summary>
    /// Passed unchanged into the fee trends query, including when it is null.
    /// </summary>
    [ObservableProperty]
    private MarketplacePlatform? _selectedPlatform;

    /// <summary>
    /// Set only after a load completes without an exception.
    /// </summary>
    [ObservableProperty]
    private bool _hasData;

    /// <summary>
    /// Read by every export path; while it is null, the PDF and CSV exports produce nothing.
    /// </summary>
    [ObservableProperty]
    private FeeTrendsSummaryDto? _summary;
}
