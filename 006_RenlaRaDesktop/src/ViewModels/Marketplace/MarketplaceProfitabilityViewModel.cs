/*
 * Loads a marketplace profitability report and its related tables, keeps them sortable and exports
 * or prints them. LoadReportAsync sends MediatR queries for the report, SKU profitability, return
 * impact and insights, then copies the results into observable collections bound by the view. The
 * three sortable collections share one sort column and direction. The first sort of a table after
 * each load snapshots its order so that turning sorting off can put it back. CSV export reads the
 * load-order rows in Report, while PDF export and printing read the collections as they are
 * currently displayed.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using MediatR;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Application.Marketplace.Queries.GetMarketplaceInsights;
using RenlaRa.Application.Marketplace.Queries.GetProfitabilityReport;
using RenlaRa.Application.Marketplace.Queries.GetReturnImpact;
using RenlaRa.Application.Marketplace.Queries.GetSkuProfitability;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Reporting.Documents;

using RenlaRa.Domain.Marketplace;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

namespace RenlaRa.Desktop.ViewModels.Marketplace;

public partial class MarketplaceProfitabilityViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    /// <summary>
    /// Set by Initialize and UpdateDateMode and passed only to the SKU and return-impact queries,
    /// not to the main report or insights queries.
    /// </summary>
    private MarketplaceDateMode _dateMode;
    
    [ObservableProperty]
    private DateTime? _startDate;
    
    [ObservableProperty]
    private DateTime? _endDate;
    
    [ObservableProperty]
    private ProfitabilityReportDto? _report;
    
    [ObservableProperty]
    private FeeWaterfallDto? _feeWaterfall;
    
    [ObservableProperty]
    private bool _hasData;

    // ========== SORT STATE ==========
    [ObservableProperty]
    private bool _isSortEnabled;  // Default: false (disabled)

    /// <summary>
    /// A member name shared by all three tables. A table without a matching member ignores it, so
    /// "NetProfit" sorts both channels and SKUs but leaves return impact untouched.
    /// </summary>
    [ObservableProperty]
    private string? _sortColumn;

    [ObservableProperty]
    private bool _sortAscending = true;

    // Store original order for each table
    private List<ChannelProfitabilityDto>? _defaultChannelOrder;
    /// <summary>
    /// A null snapshot means no sort has touched that table since the last load. Each load resets
    /// it, so the next sort captures the freshly loaded order.
    /// </summary>
    private List<SkuProfitabilityDto>? _defaultSkuOrder;
    private List<ReturnImpactDto>? _defaultReturnOrder;

    /// <summary>
    /// Channels may be reordered in place by sorting, while Report.Channels keeps the order the
    /// query returned.
    /// </summary>
    public ObservableCollection<ChannelProfitabilityDto> Channels { get; } = new();
    public ObservableCollection<WaterfallStepDto> WaterfallSteps { get; } = new();
    public ObservableCollection<SkuProfitabilityDto> SkuProfitability { get; } = new();
    public ObservableCollection<ReturnImpactDto> ReturnImpact { get; } = new();
    public ObservableCollection<MarketplaceInsightDto> Insights { get; } = new();
    
    public MarketplaceProfitabilityViewModel(IMediator mediator)
    {
        _mediator = mediator;
        // Default range runs from January 1 of the current year to today. Assigning the backing
        // fields skips change notifications, which are not needed before the view binds.
        _startDate = new DateTime(DateTime.Today.Year, 1, 1);
        _endDate = DateTime.Today;
    }

    public void Initialize(MarketplaceDateMode dateMode)
    {
        _dateMode = dateMode;
        // Fire-and-forget: exceptions are caught inside LoadReportAsync and reported through
        // SetError, so none escape through the discarded task.
        _ = LoadReportAsync();
    }

    public void UpdateDateMode(MarketplaceDateMode dateMode)
    {
        // Reloads everything, not just the date-mode-dependent tables, because LoadReportAsync has
        // no partial path.
        _dateMode = dateMode;
        _ = LoadReportAsync();
    }
    
    /// <summary>
    /// Steps run in a fixed order: report and channels, waterfall, SKU and returns, insights, then
    /// HasData. A failure partway leaves earlier collections refreshed and later ones still holding
    /// the previous load.
    /// </summary>
    [RelayCommand]
    private async Task LoadReportAsync()
    {
        IsLoading = true;
        ClearError();
        try
        {
            // DateOnly.FromDateTime drops the time of day. A cleared picker gives null, and the
            // report query receives that null as is.
            var start = StartDate.HasValue ? DateOnly.FromDateTime(StartDate.Value) : (DateOnly?)null;
            var end = EndDate.HasValue ? DateOnly.FromDateTime(EndDate.Value) : (DateOnly?)null;
            
            // Load report
            Report = await _mediator.Send(new GetProfitabilityReportQuery(start, end));

            // Clear and repopulate channels
            Channels.Clear();
            // The new rows replace any sorted order, so the old snapshot no longer matches and is
            // discarded.
            _defaultChannelOrder = null;
            foreach (var ch in Report.Channels)
                Channels.Add(ch);

            // Load waterfall using ObservableProperty
            FeeWaterfall = Report.Waterfall;
            WaterfallSteps.Clear();
            // FeeWaterfall is read back from Report.Waterfall, so the steps always belong to the
            // report just loaded.
            foreach (var step in FeeWaterfall.Steps)
                WaterfallSteps.Add(step);

            // If we have date range, load additional data
            if (start.HasValue && end.HasValue)
            {
                // Load SKU profitability
                var skuResult = await _mediator.Send(new GetSkuProfitabilityQuery
                {
                    PeriodStart = start.Value,
                    PeriodEnd = end.Value,
                    DateMode = _dateMode,
                });

                // SKU and return tables need both bounds. If either date is null, the else branch
                // empties them instead of querying.
                SkuProfitability.Clear();
                _defaultSkuOrder = null;
                foreach (var sku in skuResult.Products)
                    SkuProfitability.Add(sku);

                // Load return impact
                var returnResult = await _mediator.Send(new GetReturnImpactQuery
                {
                    PeriodStart = start.Value,
                    PeriodEnd = end.Value,
                    DateMode = _dateMode,
                });

                ReturnImpact.Clear();
                _defaultReturnOrder = null;
                foreach (var ret in returnResult.Platforms)
                    ReturnImpact.Add(ret);
            }
            else
            {
                SkuProfitability.Clear();
                _defaultSkuOrder = null;
                ReturnImpact.Clear();
                _defaultReturnOrder = null;
            }

            // Load insights
            var insightsResult = await _mediator.Send(new GetMarketplaceInsightsQuery { MaxInsights = 5 });
            Insights.Clear();
            foreach (var insight in insightsResult.Insights)
                Insights.Add(insight);

            // Check if we have data
            HasData = Channels.Count > 0 && Report.Total.GrossSales > 0;
        }
        catch (Exception ex)
        {
            SetError($"Failed to load profitability report: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task ExportToCsvAsync()
    {
        // The export needs Report for the header, the channel columns and the suggested file name.
        if (Report is null) return;

        try
        {
            // The save dialog needs a main window, which only the classic desktop lifetime
            // supplies. Any other lifetime, or a missing window, returns quietly without an error.
            var lifetime = Avalonia.Application.Current?.ApplicationLifetime as
                Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;

            var topLevel = lifetime?.MainWindow;
            if (topLevel is null) return;

            var file = await topLevel.StorageProvider.SaveFilePickerAsync(new Avalonia.Platform.Storage.FilePickerSaveOptions
            {
                Title = "Export Profitability Report",
                SuggestedFileName = $"marketplace-profitability-{Report.StartDate:yyyy-MM-dd}-to-{Report.EndDate:yyyy-MM-dd}.csv",
                FileTypeChoices = new[] { new Avalonia.Platform.Storage.FilePickerFileType("CSV files") { Patterns = new[] { "*.csv" } } }
            });

            // A null file means the user cancelled the picker, so nothing is written and no
            // message is shown.
            if (file is null) return;

            // The whole CSV is built in memory first and then written in one call through the
            // picked file's stream.
            var csv = BuildCsvContent();
            await using var stream = await file.OpenWriteAsync();
            await using var writer = new StreamWriter(stream, Encoding.UTF8);
            await writer.WriteAsync(csv);

            ShowSuccess("Report exported successfully.");
        }
        catch (Exception ex)
        {
            SetError($"Failed to export: {ex.Message}");
        }
    }

    [RelayCommand]
    private async Task ExportToPdfAsync()
    {
        if (Report is null) return;

        try
        {
            // Generate PDF using the document generator
            var pdfBytes = GeneratePdfBytes();
            // GeneratePdfBytes returns null when Report is null, and an empty array would produce
            // an unusable file. Either case is reported instead of saved.
            if (pdfBytes == null || pdfBytes.Length == 0)
            {
                SetError("PDF generation failed");
                return;
            }
            
            // Save to Documents folder and open
            var reportPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                "RenlaRa", "Reports");
            
            // CreateDirectory does nothing if the folder already exists, so it can run on every
            // export.
            Directory.CreateDirectory(reportPath);
            
            // A timestamp down to seconds gives each export its own file name inside the Reports
            // folder.
            var fileName = $"Marketplace_Profitability_{DateTime.Now:yyyyMMdd_HHmmss}.pdf";
            var filePath = Path.Combine(reportPath, fileName);
            
            await File.WriteAllBytesAsync(filePath, pdfBytes);

            // UseShellExecute hands the path to the operating system, which opens the PDF in
            // whatever program is associated with the file type.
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
            var printService = App.GetService<IPrintService>();
            if (printService == null)
            {
                SetError("Print service not available");
                return;
            }

            // DateRangeText uses the same format and "All Time" fallback as PeriodLabel in
            // GeneratePdfBytes, so the preview heading matches the PDF body.
            var pd = new PrintableDocument
            {
                Title = "Marketplace Profitability",
                DateRangeText = StartDate.HasValue && EndDate.HasValue
                    ? $"{StartDate.Value:MMM d, yyyy} - {EndDate.Value:MMM d, yyyy}"
                    : "All Time",
                IncludePageNumbers = true,
                DefaultOrientation = PageOrientation.Landscape,
                DefaultPaperSize = PaperSize.Letter,
                PdfGenerator = GeneratePdfBytes
            };

            await printService.ShowPrintPreviewAsync(pd, App.MainWindow);
        }
        catch (Exception ex)
        {
            SetError($"Print failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Builds the PDF from the displayed Channels and WaterfallSteps, so a user's sort order
    /// carries into the PDF. Totals come from Report.Total. The Schedule C section gets an empty
    /// list and zero totals.
    /// </summary>
    private byte[]? GeneratePdfBytes()
    {
        // We need the Report to generate the PDF
        if (Report is null) return null;

        // Build the document data from current ViewModel state
        var reportData = new MarketplaceProfitabilityReportData
        {
            Title = "Marketplace Profitability",
            PeriodLabel = StartDate.HasValue && EndDate.HasValue
                ? $"{StartDate.Value:MMM d, yyyy} - {EndDate.Value:MMM d, yyyy}"
                : "All Time",
            Channels = Channels.Select(c => new MarketplaceChannelData
            {
                ChannelName = c.ChannelName,
                GrossSales = c.GrossSales,
                ReferralFees = c.ReferralFees,
                FulfillmentFees = c.FulfillmentFees,
                AdvertisingFees = c.AdvertisingFees,
                StorageFees = c.StorageFees,
                OtherFees = c.OtherFees,
                Returns = c.Returns,
                NetProfit = c.NetProfit,
                MarginPercent = c.MarginPercent
            }).ToList(),
            WaterfallSteps = WaterfallSteps.Select(s => new WaterfallStepData
            {
                Label = s.Label,
                Amount = s.Amount,
                RunningTotal = s.RunningTotal,
                PercentOfGross = s.PercentOfGross
            }).ToList(),
            ScheduleCLines = new List<ScheduleCLineSummaryData>(),

            // Totals
            TotalGross = Report.Total.GrossSales,
            TotalFees = Report.Total.TotalFees,
            TotalReturns = Report.Total.Returns,
            TotalNetProfit = Report.Total.NetProfit,
            TotalMarginPercent = Report.Total.MarginPercent,
            
            // Schedule C
            ScheduleCTotalIncome = 0,
            ScheduleCTotalExpenses = 0,
            ScheduleCNetBusinessIncome = 0
        };
        
        // The document object receives only the plain data copied above, not the DTOs or the view
        // model.
        var document = new MarketplaceProfitabilityReportDocument(reportData);
        return document.GeneratePdf();
    }

    /// <summary>
    /// Produces one column per channel plus a Total column, and thirteen metric rows. With two
    /// channels, the header is "Metric,A,B,Total" and each row has four values after its label.
    /// </summary>
    private string BuildCsvContent()
    {
        var sb = new StringBuilder();
        // The header line uses the dates stored in Report, not the current pickers, so it
        // describes the data actually loaded.
        sb.AppendLine($"Marketplace Profitability Report: {Report.StartDate:yyyy-MM-dd} to {Report.EndDate:yyyy-MM-dd}");
        sb.AppendLine();

        // Header row
        sb.Append("Metric");
        // Report.Channels is used rather than Channels, so the CSV keeps load order whatever sort
        // is shown on screen.
        foreach (var ch in Report.Channels)
            sb.Append($",{EscapeCsv(ch.ChannelName)}");
        sb.AppendLine(",Total");

        // Data rows
        AppendRow(sb, "Gross Sales", c => c.GrossSales);
        // The CSV also includes COGS, gross margin, total fees and shipping costs, which the PDF
        // channel data does not carry.
        AppendRow(sb, "COGS", c => c.Cogs);
        AppendRow(sb, "Gross Margin", c => c.GrossMargin);
        AppendRow(sb, "Referral Fees", c => c.ReferralFees);
        AppendRow(sb, "Fulfillment Fees", c => c.FulfillmentFees);
        AppendRow(sb, "Advertising Fees", c => c.AdvertisingFees);
        AppendRow(sb, "Storage Fees", c => c.StorageFees);
        AppendRow(sb, "Other Fees", c => c.OtherFees);
        AppendRow(sb, "Total Fees", c => c.TotalFees);
        AppendRow(sb, "Shipping Costs", c => c.ShippingCosts);
        AppendRow(sb, "Returns", c => c.Returns);
        AppendRow(sb, "Net Profit", c => c.NetProfit);
        AppendRow(sb, "Margin %", c => c.MarginPercent);

        return sb.ToString();
    }

    /// <summary>
    /// Writes one row: the per-channel values, then the value from Report.Total. F2 uses the
    /// invariant culture, so decimals always use a period and never add extra CSV columns.
    /// </summary>
    private void AppendRow(StringBuilder sb, string label, Func<ChannelProfitabilityDto, decimal> selector)
    {
        sb.Append(label);
        foreach (var ch in Report.Channels)
            sb.Append($",{selector(ch).ToString("F2", CultureInfo.InvariantCulture)}");
        sb.AppendLine($",{selector(Report.Total).ToString("F2", CultureInfo.InvariantCulture)}");
    }

    /// <summary>
    /// A name is wrapped in quotes only if it contains a comma or quote, and inner quotes are
    /// doubled. For example, A "B", C becomes "A ""B"", C".
    /// </summary>
    private static string EscapeCsv(string value)
    {
        if (value.Contains(',') || value.Contains('"'))
            return $"\"{value.Replace("\"", "\"\"")}\"";
        return value;
    }

    /// <summary>
    /// Clicking the current column flips the direction; a new column starts ascending. For example,
    /// GrossSales gives ascending, GrossSales again gives descending, and NetProfit then gives
    /// ascending.
    /// </summary>
    public void HandleColumnSort(string? sortMemberPath)
    {
        if (string.IsNullOrEmpty(sortMemberPath)) return;
        // When sorting is off, clicks change neither the stored sort state nor the rows.
        if (!IsSortEnabled) return; // Guard

        if (SortColumn == sortMemberPath)
        {
            SortAscending = !SortAscending;
        }
        else
        {
            SortColumn = sortMemberPath;
            SortAscending = true;
        }

        ApplyCurrentSort();
    }

    /// <summary>
    /// All three tables are sorted from the same SortColumn. Each table ignores names it does not
    /// map.
    /// </summary>
    private void ApplyCurrentSort()
    {
        if (string.IsNullOrEmpty(SortColumn)) return;

        SortChannels();
        SortSkuProfitability();
        SortReturnImpact();
    }

    private void SortChannels()
    {
        // An empty table is skipped before the snapshot, so no empty snapshot is stored. The
        // snapshot is taken on the first sort once rows exist.
        if (Channels.Count == 0) return;

        // Store original order on first sort
        _defaultChannelOrder ??= Channels.ToList();

        // An unmapped column gives null, and the table keeps its current order. LINQ ordering is
        // stable, so tied values keep their current relative order.
        IOrderedEnumerable<ChannelProfitabilityDto>? sorted = SortColumn switch
        {
            nameof(ChannelProfitabilityDto.ChannelName) =>
                SortAscending ? Channels.OrderBy(c => c.ChannelName) : Channels.OrderByDescending(c => c.ChannelName),
            nameof(ChannelProfitabilityDto.GrossSales) =>
                SortAscending ? Channels.OrderBy(c => c.GrossSales) : Channels.OrderByDescending(c => c.GrossSales),
            nameof(ChannelProfitabilityDto.ReferralFees) =>
                SortAscending ? Channels.OrderBy(c => c.ReferralFees) : Channels.OrderByDescending(c => c.ReferralFees),
            nameof(ChannelProfitabilityDto.FulfillmentFees) =>
                SortAscending ? Channels.OrderBy(c => c.FulfillmentFees) : Channels.OrderByDescending(c => c.FulfillmentFees),
            nameof(ChannelProfitabilityDto.AdvertisingFees) =>
                SortAscending ? Channels.OrderBy(c => c.AdvertisingFees) : Channels.OrderByDescending(c => c.AdvertisingFees),
            nameof(ChannelProfitabilityDto.StorageFees) =>
                SortAscending ? Channels.OrderBy(c => c.StorageFees) : Channels.OrderByDescending(c => c.StorageFees),
            nameof(ChannelProfitabilityDto.OtherFees) =>
                SortAscending ? Channels.OrderBy(c => c.OtherFees) : Channels.OrderByDescending(c => c.OtherFees),
            nameof(ChannelProfitabilityDto.Returns) =>
                SortAscending ? Channels.OrderBy(c => c.Returns) : Channels.OrderByDescending(c => c.Returns),
            nameof(ChannelProfitabilityDto.NetProfit) =>
                SortAscending ? Channels.OrderBy(c => c.NetProfit) : Channels.OrderByDescending(c => c.NetProfit),
            nameof(ChannelProfitabilityDto.MarginPercent) =>
                SortAscending ? Channels.OrderBy(c => c.MarginPercent) : Channels.OrderByDescending(c => c.MarginPercent),
            _ => null
        };

        if (sorted is null) return;

        // The ordered query is lazy over Channels itself, so it must be materialized before Clear.
        // Otherwise enumeration would read the already-emptied collection.
        var result = sorted.ToList();
        Channels.Clear();
        foreach (var item in result) Channels.Add(item);
    }

    private void SortSkuProfitability()
    {
        if (SkuProfitability.Count == 0) return;

        // Same lazy snapshot rule as channels: it is captured on the first sort after a load and
        // dropped by the next load.
        _defaultSkuOrder ??= SkuProfitability.ToList();

        IOrderedEnumerable<SkuProfitabilityDto>? sorted = SortColumn switch
        {
            nameof(SkuProfitabilityDto.Sku) =>
                SortAscending ? SkuProfitability.OrderBy(s => s.Sku) : SkuProfitability.OrderByDescending(s => s.Sku),
            nameof(SkuProfitabilityDto.Platform) =>
                SortAscending ? SkuProfitability.OrderBy(s => s.Platform) : SkuProfitability.OrderByDescending(s => s.Platform),
            nameof(SkuProfitabilityDto.UnitsSold) =>
                SortAscending ? SkuProfitability.OrderBy(s => s.UnitsSold) : SkuProfitability.OrderByDescending(s => s.UnitsSold),
            nameof(SkuProfitabilityDto.Revenue) =>
                SortAscending ? SkuProfitability.OrderBy(s => s.Revenue) : SkuProfitability.OrderByDescending(s => s.Revenue),
            nameof(SkuProfitabilityDto.Fees) =>
                SortAscending ? SkuProfitability.OrderBy(s => s.Fees) : SkuProfitability.OrderByDescending(s => s.Fees),
            nameof(SkuProfitabilityDto.TotalCogs) =>
                SortAscending ? SkuProfitability.OrderBy(s => s.TotalCogs) : SkuProfitability.OrderByDescending(s => s.TotalCogs),
            nameof(SkuProfitabilityDto.NetProfit) =>
                SortAscending ? SkuProfitability.OrderBy(s => s.NetProfit) : SkuProfitability.OrderByDescending(s => s.NetProfit),
            nameof(SkuProfitabilityDto.ProfitPerUnit) =>
                SortAscending ? SkuProfitability.OrderBy(s => s.ProfitPerUnit) : SkuProfitability.OrderByDescending(s => s.ProfitPerUnit),
            _ => null
        };

        if (sorted is null) return;

        // Materialized before Clear for the same reason as in SortChannels.
        var result = sorted.ToList();
        SkuProfitability.Clear();
        foreach (var item in result) SkuProfitability.Add(item);
    }

    private void SortReturnImpact()
    {
        if (ReturnImpact.Count == 0) return;

        // Captured before reordering so the snapshot holds the loaded order, not a sorted one.
        _defaultReturnOrder ??= ReturnImpact.ToList();

        IOrderedEnumerable<ReturnImpactDto>? sorted = SortColumn switch
        {
            nameof(ReturnImpactDto.PlatformName) =>
                SortAscending ? ReturnImpact.OrderBy(r => r.PlatformName) : ReturnImpact.OrderByDescending(r => r.PlatformName),
            nameof(ReturnImpactDto.TotalOrders) =>
                SortAscending ? ReturnImpact.OrderBy(r => r.TotalOrders) : ReturnImpact.OrderByDescending(r => r.TotalOrders),
            nameof(ReturnImpactDto.TotalReturns) =>
                SortAscending ? ReturnImpact.OrderBy(r => r.TotalReturns) : ReturnImpact.OrderByDescending(r => r.TotalReturns),
            nameof(ReturnImpactDto.ReturnRate) =>
                SortAscending ? ReturnImpact.OrderBy(r => r.ReturnRate) : ReturnImpact.OrderByDescending(r => r.ReturnRate),
            nameof(ReturnImpactDto.RefundedAmount) =>
                SortAscending ? ReturnImpact.OrderBy(r => r.RefundedAmount) : ReturnImpact.OrderByDescending(r => r.RefundedAmount),
            nameof(ReturnImpactDto.NonRefundedFeesLost) =>
                SortAscending ? ReturnImpact.OrderBy(r => r.NonRefundedFeesLost) : ReturnImpact.OrderByDescending(r => r.NonRefundedFeesLost),
            _ => null
        };

        if (sorted is null) return;

        // Materialized before Clear, since the query reads ReturnImpact.
        var result = sorted.ToList();
        ReturnImpact.Clear();
        foreach (var item in result) ReturnImpact.Add(item);
    }

    private void RestoreDefaultSort()
    {
        // Clearing SortColumn means the next click on any column starts a fresh ascending sort.
        SortColumn = null!;
        SortAscending = true;

        // A table that was never sorted since the last load has no snapshot and is already in load
        // order, so it is left alone. Snapshots stay set afterwards and are reused by later sorts.
        if (_defaultChannelOrder is not null)
        {
            Channels.Clear();
            foreach (var item in _defaultChannelOrder) Channels.Add(item);
        }

        if (_defaultSkuOrder is not null)
        {
            SkuProfitability.Clear();
            foreach (var item in _defaultSkuOrder) SkuProfitability.Add(item);
        }

        if (_defaultReturnOrder is not null)
        {
            ReturnImpact.Clear();
            foreach (var item in _defaultReturnOrder) ReturnImpact.Add(item);
        }
    }

    /// <summary>
    /// Called by the generated IsSortEnabled setter after a change. Enabling sorting does nothing
    /// until a column is clicked; only disabling restores the snapshots.
    /// </summary>
    partial void OnIsSortEnabledChanged(bool value)
    {
        if (!value)
        {
            // Sort disabled — restore default order
            RestoreDefaultSort();
        }
    }
}
