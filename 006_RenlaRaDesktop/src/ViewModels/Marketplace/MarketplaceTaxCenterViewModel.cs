/*
 * Loads one tax year's 1099-K reconciliation through MediatR and exposes it to the view as
 * combined totals plus three lists: per-platform breakdowns, sales tax by state and Schedule C
 * lines. Initialize, UpdateDateMode and Refresh each start LoadDataAsync without awaiting it. The
 * query sends the current TaxYear and the stored date mode. The CSV, PDF and print commands do not
 * query again; they read the loaded properties and collections, and each does nothing while
 * HasData is false. CSV goes to a file the user picks, PDF to a timestamped file under Documents,
 * and printing hands a lazy PDF builder to the print service.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Application.Marketplace.Queries.Get1099KReconciliation;
using RenlaRa.Desktop.Services;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Desktop.ViewModels.Marketplace;

/// <summary>
/// Marketplace Tax Center ViewModel - unified tax controls view
/// Supports both Accounting and Cash date modes per user preference
/// </summary>
public partial class MarketplaceTaxCenterViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    /// <summary>
    /// Sent with every reconciliation query and set only by Initialize or UpdateDateMode, so a load
    /// that runs before either of them uses the enum's default value.
    /// </summary>
    private MarketplaceDateMode _dateMode;

    #region Observable Properties

    /// <summary>
    /// Sent to the query and used in titles and export file names; it starts at the current
    /// calendar year, which is also the first entry in AvailableTaxYears.
    /// </summary>
    [ObservableProperty]
    private int _taxYear = DateTime.Today.Year;

    /// <summary>
    /// Combined totals from the last load that set it; GeneratePdfBytes returns null while this is
    /// null.
    /// </summary>
    [ObservableProperty]
    private TaxReconciliation1099KDto? _reconciliation;

    /// <summary>
    /// True only when a load produced combined totals and at least one platform row; the CSV, PDF
    /// and print commands return at once while it is false.
    /// </summary>
    [ObservableProperty]
    private bool _hasData;

    [ObservableProperty]
    private bool _isSortEnabled = true;

    #endregion

    #region Collections

    /// <summary>
    /// These get-only instances are cleared and refilled in place on each successful query rather
    /// than replaced, so bindings keep pointing at the same collections.
    /// </summary>
    public ObservableCollection<PlatformTax1099KBreakdownDto> PlatformBreakdowns { get; } = new();
    public ObservableCollection<SalesTaxSummaryDto> SalesTaxSummary { get; } = new();
    public ObservableCollection<ScheduleCLineDto> ScheduleCLines { get; } = new();
    /// <summary>
    /// Filled once at construction with the current year and the two years before it.
    /// </summary>
    public ObservableCollection<int> AvailableTaxYears { get; } = new() { DateTime.Today.Year, DateTime.Today.Year - 1, DateTime.Today.Year - 2 };

    #endregion

    public MarketplaceTaxCenterViewModel(IMediator mediator)
    {
        _mediator = mediator;
    }

    /// <summary>
    /// The task is discarded, so this returns before any data arrives, and load failures are
    /// reported through SetError inside LoadDataAsync instead of reaching the caller.
    /// </summary>
    public void Initialize(MarketplaceDateMode dateMode)
    {
        _dateMode = dateMode;
        _ = LoadDataAsync();
    }

    /// <summary>
    /// Takes the same path as Initialize, so the new mode applies to this load and to every later
    /// one.
    /// </summary>
    public void UpdateDateMode(MarketplaceDateMode dateMode)
    {
        _dateMode = dateMode;
        _ = LoadDataAsync(); // Reload data with new date mode
    }

    /// <summary>
    /// Reloads with the stored mode and whatever TaxYear holds now, which picks up any change to
    /// the year since the last load.
    /// </summary>
    public void Refresh()
    {
        _ = LoadDataAsync();
    }

    #region Commands

    [RelayCommand]
    private async Task LoadDataAsync()
    {
        // The finally block resets this, so it clears whether the query succeeds or throws.
        IsLoading = true;
        ClearError();

        try
        {
            // Load 1099-K reconciliation
            var reconciliationQuery = new Get1099KReconciliationQuery
            {
                TaxYear = TaxYear,
                DateMode = _dateMode
            };

            var result = await _mediator.Send(reconciliationQuery);
            // Assigned before the lists are refilled, so for a moment the new totals sit beside
            // the previous rows.
            Reconciliation = result.Combined;

            // Populate platform breakdowns
            PlatformBreakdowns.Clear();
            foreach (var breakdown in result.PerPlatform)
            {
                PlatformBreakdowns.Add(breakdown);
            }

            // Populate sales tax summary
            SalesTaxSummary.Clear();
            foreach (var state in result.SalesTaxByState)
            {
                SalesTaxSummary.Add(state);
            }

            // Populate Schedule C lines
            ScheduleCLines.Clear();
            foreach (var line in result.ScheduleCLines)
            {
                ScheduleCLines.Add(line);
            }

            // Example: a year with combined totals but no per-platform rows leaves this false,
            // which disables all three outputs even though the totals are loaded.
            HasData = Reconciliation != null && PlatformBreakdowns.Count > 0;
        }
        catch (Exception ex)
        {
            // If Send throws, none of the properties or lists has been touched yet, so the
            // previous data stays on screen.
            SetError($"Failed to load tax center data: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private async Task ExportToCsvAsync()
    {
        if (!HasData) return;

        try
        {
            // The save dialog needs a top-level window; outside a classic desktop lifetime, or
            // with no main window, the export stops without any message.
            var app = Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;
            var mainWindow = app?.MainWindow;
            if (mainWindow == null) return;

            var storageProvider = mainWindow.StorageProvider;

            var file = await storageProvider.SaveFilePickerAsync(new Avalonia.Platform.Storage.FilePickerSaveOptions
            {
                Title = "Export Tax Center Report",
                SuggestedFileName = $"marketplace-tax-center-{TaxYear}.csv",
                FileTypeChoices = new[] { new Avalonia.Platform.Storage.FilePickerFileType("CSV files") { Patterns = new[] { "*.csv" } } }
            });

            // A null file means the picker was cancelled, so nothing is written.
            if (file == null) return;

            var csv = BuildCsvContent();
            // The stream and the writer are disposed when the try block ends, which flushes the
            // text; Encoding.UTF8 makes the writer put a byte order mark first.
            await using var stream = await file.OpenWriteAsync();
            // Amounts are written with F2 under the invariant culture, so the decimal separator is
            // always a period and the numbers stay in their own CSV columns.
            await using var writer = new System.IO.StreamWriter(stream, System.Text.Encoding.UTF8);
            await writer.WriteAsync(csv);

            ShowSuccess("Tax Center report exported successfully.");
        }
        catch (Exception ex)
        {
            SetError($"Failed to export: {ex.Message}");
        }
    }

    [RelayCommand]
    private async Task ExportToPdfAsync()
    {
        if (!HasData) return;

        try
        {
            // GeneratePdfBytes returns null only when Reconciliation is null; an exception thrown
            // while rendering falls through to the catch below instead.
            var pdfBytes = GeneratePdfBytes();
            if (pdfBytes == null || pdfBytes.Length == 0)
            {
                SetError("PDF generation failed");
                return;
            }

            // Output goes under Documents/RenlaRa/Reports, and CreateDirectory does nothing if
            // that folder already exists.
            var reportsDir = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                "RenlaRa", "Reports");
            System.IO.Directory.CreateDirectory(reportsDir);

            // The local time stamp, down to seconds, gives each export its own name unless two
            // exports happen within the same second.
            var fileName = $"Marketplace_TaxCenter_{TaxYear}_{DateTime.Now:yyyyMMdd_HHmmss}.pdf";
            var filePath = System.IO.Path.Combine(reportsDir, fileName);

            await System.IO.File.WriteAllBytesAsync(filePath, pdfBytes);

            // UseShellExecute hands the path to the operating system, which opens it in the
            // default PDF viewer; unlike the CSV path, this one shows no success message.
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

    [RelayCommand]
    private async Task PrintAsync()
    {
        if (!HasData) return;

        try
        {
            // Resolved from the application at call time rather than injected; a null result is
            // reported as an error instead of being dereferenced.
            var printService = App.GetService<IPrintService>();
            if (printService == null)
            {
                SetError("Print service not available");
                return;
            }

            // PdfGenerator is a delegate, so the PDF is built only when the print service calls
            // it, from whatever data is loaded at that moment.
            var document = new PrintableDocument
            {
                Title = "Marketplace Tax Center",
                DefaultOrientation = PageOrientation.Portrait,
                DefaultPaperSize = PaperSize.Letter,
                DateRangeText = $"Tax Year {TaxYear}",
                IncludePageNumbers = true,
                PdfGenerator = () => GeneratePdfBytes()
            };

            await printService.ShowPrintPreviewAsync(document, App.MainWindow);
        }
        catch (Exception ex)
        {
            SetError($"Print failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Generates PDF bytes from Tax Center data using QuestPDF.
    /// Returns null if generation fails.
    /// </summary>
    private byte[]? GeneratePdfBytes()
    {
        // Guards the field reads below; exceptions from building or rendering the document are not
        // caught here but reach the calling command's catch block.
        if (Reconciliation == null) return null;

        // Copies each DTO field by field into the reporting types, and ToList gives the document
        // its own lists rather than the observable collections.
        var data = new RenlaRa.Desktop.Services.Reporting.Documents.MarketplaceTaxCenterReportData
        {
            Title = "Marketplace Tax Center",
            PeriodLabel = $"Tax Year {TaxYear}",
            Reconciliation = new RenlaRa.Desktop.Services.Reporting.Documents.TaxReconciliationData
            {
                GrossSales = Reconciliation.GrossSales,
                MarketplaceFees = Reconciliation.MarketplaceFees,
                RefundsIssued = Reconciliation.RefundsIssued,
                SalesTaxCollectedByPlatform = Reconciliation.SalesTaxCollectedByPlatform,
                ShippingReimbursements = Reconciliation.ShippingReimbursements,
                OtherAdjustments = Reconciliation.OtherAdjustments,
                NetRevenue = Reconciliation.NetRevenue,
                DifferenceExplained = Reconciliation.DifferenceExplained,
                UnreconciledAmount = Reconciliation.UnreconciledAmount
            },
            PlatformBreakdowns = PlatformBreakdowns.Select(pb => new RenlaRa.Desktop.Services.Reporting.Documents.PlatformTaxBreakdownData
            {
                PlatformName = pb.PlatformName,
                Gross1099K = pb.Gross1099K,
                Fees = pb.Fees,
                Refunds = pb.Refunds,
                TaxCollected = pb.TaxCollected,
                NetRevenue = pb.NetRevenue
            }).ToList(),
            SalesTaxByState = SalesTaxSummary.Select(st => new RenlaRa.Desktop.Services.Reporting.Documents.SalesTaxStateData
            {
                State = st.State,
                AmazonTax = st.AmazonTax,
                ShopifyTax = st.ShopifyTax,
                EtsyTax = st.EtsyTax,
                EBayTax = st.EBayTax,
                TotalTax = st.TotalTax
            }).ToList(),
            ScheduleCLines = ScheduleCLines.Select(sc => new RenlaRa.Desktop.Services.Reporting.Documents.TaxCenterScheduleCLineData
            {
                ScheduleCLine = sc.ScheduleCLine,
                Description = sc.Description,
                Amount = sc.Amount
            }).ToList()
        };

        var document = new RenlaRa.Desktop.Services.Reporting.Documents.MarketplaceTaxCenterReportDocument(data);
        return document.GeneratePdf();
    }

    private string BuildCsvContent()
    {
        var csv = new System.Text.StringBuilder();
        // Layout: a title line, then up to four sections, each skipped when empty, with a heading,
        // a column header row and a trailing blank line, except that the Schedule C section ends
        // without one.
        csv.AppendLine($"Marketplace Tax Center Report - Tax Year {TaxYear}");
        csv.AppendLine();

        if (Reconciliation != null)
        {
            csv.AppendLine("1099-K RECONCILIATION");
            csv.AppendLine("Item,Amount");
            // Rows labelled Less: keep each amount's stored sign and are not negated, so fees of
            // 120.5 are written as 120.50.
            csv.AppendLine(CultureInfo.InvariantCulture, $"Gross Sales,{Reconciliation.GrossSales:F2}");
            csv.AppendLine(CultureInfo.InvariantCulture, $"Less: Marketplace Fees,{Reconciliation.MarketplaceFees:F2}");
            csv.AppendLine(CultureInfo.InvariantCulture, $"Less: Refunds Issued,{Reconciliation.RefundsIssued:F2}");
            csv.AppendLine(CultureInfo.InvariantCulture, $"Less: Sales Tax Collected by Platform,{Reconciliation.SalesTaxCollectedByPlatform:F2}");
            csv.AppendLine(CultureInfo.InvariantCulture, $"Less: Shipping Reimbursements,{Reconciliation.ShippingReimbursements:F2}");
            csv.AppendLine(CultureInfo.InvariantCulture, $"Other Adjustments,{Reconciliation.OtherAdjustments:F2}");
            csv.AppendLine(CultureInfo.InvariantCulture, $"Net Revenue,{Reconciliation.NetRevenue:F2}");
            csv.AppendLine(CultureInfo.InvariantCulture, $"Difference Explained,{Reconciliation.DifferenceExplained:F2}");
            csv.AppendLine(CultureInfo.InvariantCulture, $"Unreconciled Amount,{Reconciliation.UnreconciledAmount:F2}");
            csv.AppendLine();
        }

        if (PlatformBreakdowns.Count > 0)
        {
            csv.AppendLine("PLATFORM BREAKDOWN");
            csv.AppendLine("Platform,Gross 1099-K,Fees,Refunds,Tax Collected,Net Revenue");
            foreach (var breakdown in PlatformBreakdowns)
            {
                // Only text columns go through EscapeCsv, because an invariant F2 number has no
                // thousands separator and so never contains a comma.
                csv.AppendLine(CultureInfo.InvariantCulture, $"{EscapeCsv(breakdown.PlatformName)},{breakdown.Gross1099K:F2},{breakdown.Fees:F2},{breakdown.Refunds:F2},{breakdown.TaxCollected:F2},{breakdown.NetRevenue:F2}");
            }
            csv.AppendLine();
        }

        if (SalesTaxSummary.Count > 0)
        {
            csv.AppendLine("SALES TAX BY STATE");
            csv.AppendLine("State,Amazon,Shopify,Etsy,eBay,Total");
            foreach (var state in SalesTaxSummary)
            {
                // A null state name becomes Unknown before escaping, because EscapeCsv calls
                // Contains on its argument.
                csv.AppendLine(CultureInfo.InvariantCulture, $"{EscapeCsv(state.State ?? "Unknown")},{state.AmazonTax:F2},{state.ShopifyTax:F2},{state.EtsyTax:F2},{state.EBayTax:F2},{state.TotalTax:F2}");
            }
            csv.AppendLine();
        }

        if (ScheduleCLines.Count > 0)
        {
            csv.AppendLine("SCHEDULE C LINES");
            csv.AppendLine("Line,Description,Amount");
            foreach (var line in ScheduleCLines)
            {
                csv.AppendLine(CultureInfo.InvariantCulture, $"{EscapeCsv(line.ScheduleCLine)},{EscapeCsv(line.Description)},{line.Amount:F2}");
            }
        }

        return csv.ToString();
    }

    /// <summary>
    /// Quotes a field only when it holds a comma or a double quote, doubling each inner quote:
    /// Smith, Inc. becomes "Smith, Inc." and 5" Box becomes "5"" Box".
    /// </summary>
    private static string EscapeCsv(string value)
    {
        if (value.Contains(',') || value.Contains('"'))
            return $"\"{value.Replace("\"", "\"\"")}\"";
        return value;
    }

    #endregion
}
