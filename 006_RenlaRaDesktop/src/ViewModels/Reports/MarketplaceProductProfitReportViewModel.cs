/*
 * Loads a per-SKU profitability report for the chosen date range and account filter through a
 * MediatR query. It copies the report's counts and total into bindable properties and fills
 * Products in the order the report returns. PDF export reads that same collection, so the document
 * follows whatever sort is on screen. Sorting reorders Products in place. The first sort after a
 * load saves the load order in _defaultOrder so RestoreDefaultSort can bring it back, and each
 * load discards that snapshot.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using MediatR;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Application.Marketplace.Queries.GetProductProfitabilityReport;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Reporting.Documents;

namespace RenlaRa.Desktop.ViewModels.Reports;

/// <summary>
/// View model for the per-product SKU profitability report.
/// </summary>
public partial class MarketplaceProductProfitReportViewModel : MarketplaceReportViewModelBase
{
    /// <summary>
    /// Keeps the whole last report; while it is null, GeneratePdfBytes produces nothing.
    /// </summary>
    [ObservableProperty]
    private ProductProfitabilityReportDto? _productReport;

    [ObservableProperty]
    private ProductProfitDto? _total;

    [ObservableProperty]
    private int _totalProducts;

    [ObservableProperty]
    private int _profitableProducts;

    [ObservableProperty]
    private int _unprofitableProducts;

    [ObservableProperty]
    private bool _hasSkuData;

    /// <summary>
    /// Rows in load order, captured by the first sort after a load; null means nothing has been
    /// sorted since the last load.
    /// </summary>
    private List<ProductProfitDto>? _defaultOrder;

    public ObservableCollection<ProductProfitDto> Products { get; } = new();

    public MarketplaceProductProfitReportViewModel(
        IMediator mediator,
        INavigationService? navigationService = null,
        IDesktopSettingsService? settingsService = null,
        ICacheInvalidationService? cacheInvalidationService = null)
        : base(mediator, navigationService, settingsService, cacheInvalidationService)
    {
        // Also becomes the PDF title in GeneratePdfBytes.
        ReportTitle = "Product Profitability";
    }

    protected override async Task LoadReportDataAsync()
    {
        // DateOnly.FromDateTime drops the time of day, so a picker value of 14:30 on a date still
        // queries that whole date.
        var startDate = DateOnly.FromDateTime(StartDate);
        var endDate = DateOnly.FromDateTime(EndDate);

        var report = await Mediator.Send(
            new GetProductProfitabilityReportQuery(startDate, endDate, GetSelectedAccountFilter()));

        ProductReport = report;
        Total = report.Total;
        TotalProducts = report.TotalProducts;
        ProfitableProducts = report.ProfitableProducts;
        UnprofitableProducts = report.UnprofitableProducts;
        HasSkuData = report.HasSkuData;

        // Cleared before the rows change so a snapshot from an earlier report can never be
        // restored over the new rows.
        _defaultOrder = null;
        // Products has only a getter, so its items are replaced in place rather than swapping in a
        // new collection.
        Products.Clear();
        foreach (var product in report.Products)
        {
            Products.Add(product);
        }

        // Based only on the row count, so a report with a Total but no product rows counts as
        // having no data.
        HasData = Products.Count > 0;
    }

    protected override byte[]? GeneratePdfBytes()
    {
        if (ProductReport == null)
            return null;

        // Rows come from the bound Products collection rather than ProductReport.Products, so the
        // PDF keeps the current on-screen sort order.
        var docData = new MarketplaceProductProfitReportData
        {
            Title = ReportTitle,
            PeriodLabel = ReportSubtitle,
            TotalProducts = TotalProducts,
            ProfitableProducts = ProfitableProducts,
            UnprofitableProducts = UnprofitableProducts,
            HasSkuData = HasSkuData,
            TotalNetProfit = Total?.NetProfit ?? 0,
            Products = Products.Select(p => new ProductProfitPdfItem
            {
                Sku = p.Sku,
                Platform = p.Platform,
                OrderCount = p.OrderCount,
                RefundOrderCount = p.RefundOrderCount,
                GrossSales = p.GrossSales,
                ReferralFees = p.ReferralFees,
                FulfillmentFees = p.FulfillmentFees,
                AdvertisingFees = p.AdvertisingFees,
                OtherFees = p.OtherFees,
                TotalFees = p.TotalFees,
                Refunds = p.Refunds,
                RefundRate = p.RefundRate,
                NetProfit = p.NetProfit,
                MarginPercent = p.MarginPercent,
                RevenueShare = p.RevenueShare
            }).ToList(),
            Total = Total == null ? null : new ProductProfitPdfItem
            {
                Sku = "TOTAL",
                OrderCount = Total.OrderCount,
                RefundOrderCount = Total.RefundOrderCount,
                GrossSales = Total.GrossSales,
                ReferralFees = Total.ReferralFees,
                FulfillmentFees = Total.FulfillmentFees,
                AdvertisingFees = Total.AdvertisingFees,
                OtherFees = Total.OtherFees,
                TotalFees = Total.TotalFees,
                Refunds = Total.Refunds,
                RefundRate = Total.RefundRate,
                NetProfit = Total.NetProfit,
                MarginPercent = Total.MarginPercent,
                RevenueShare = Total.RevenueShare
            }
        };

        var document = new MarketplaceProductProfitReportDocument(
            docData,
            ReportCompanyName);

        return document.GeneratePdf();
    }

    protected override void ApplyCurrentSort()
    {
        // With no sort column or no rows, nothing is reordered and no snapshot is taken.
        if (string.IsNullOrEmpty(SortColumn) || Products.Count == 0)
            return;

        // ??= keeps only the first snapshot. For example, load A,B,C, then sort by NetProfit to
        // get C,A,B, then by Sku: the snapshot still holds A,B,C.
        _defaultOrder ??= Products.ToList();

        // Each OrderBy is stable, so rows with equal keys keep their current relative order. A
        // column name not listed here gives null.
        var sorted = SortColumn switch
        {
            nameof(ProductProfitDto.Sku) =>
                SortAscending ? Products.OrderBy(p => p.Sku) : Products.OrderByDescending(p => p.Sku),
            nameof(ProductProfitDto.Platform) =>
                SortAscending ? Products.OrderBy(p => p.Platform) : Products.OrderByDescending(p => p.Platform),
            nameof(ProductProfitDto.OrderCount) =>
                SortAscending ? Products.OrderBy(p => p.OrderCount) : Products.OrderByDescending(p => p.OrderCount),
            nameof(ProductProfitDto.GrossSales) =>
                SortAscending ? Products.OrderBy(p => p.GrossSales) : Products.OrderByDescending(p => p.GrossSales),
            nameof(ProductProfitDto.ReferralFees) =>
                SortAscending ? Products.OrderBy(p => p.ReferralFees) : Products.OrderByDescending(p => p.ReferralFees),
            nameof(ProductProfitDto.FulfillmentFees) =>
                SortAscending ? Products.OrderBy(p => p.FulfillmentFees) : Products.OrderByDescending(p => p.FulfillmentFees),
            nameof(ProductProfitDto.AdvertisingFees) =>
                SortAscending ? Products.OrderBy(p => p.AdvertisingFees) : Products.OrderByDescending(p => p.AdvertisingFees),
            nameof(ProductProfitDto.OtherFees) =>
                SortAscending ? Products.OrderBy(p => p.OtherFees) : Products.OrderByDescending(p => p.OtherFees),
            nameof(ProductProfitDto.TotalFees) =>
                SortAscending ? Products.OrderBy(p => p.TotalFees) : Products.OrderByDescending(p => p.TotalFees),
            nameof(ProductProfitDto.Refunds) =>
                SortAscending ? Products.OrderBy(p => p.Refunds) : Products.OrderByDescending(p => p.Refunds),
            nameof(ProductProfitDto.RefundRate) =>
                SortAscending ? Products.OrderBy(p => p.RefundRate) : Products.OrderByDescending(p => p.RefundRate),
            nameof(ProductProfitDto.NetProfit) =>
                SortAscending ? Products.OrderBy(p => p.NetProfit) : Products.OrderByDescending(p => p.NetProfit),
            nameof(ProductProfitDto.MarginPercent) =>
                SortAscending ? Products.OrderBy(p => p.MarginPercent) : Products.OrderByDescending(p => p.MarginPercent),
            nameof(ProductProfitDto.RevenueShare) =>
                SortAscending ? Products.OrderBy(p => p.RevenueShare) : Products.OrderByDescending(p => p.RevenueShare),
            _ => null as IOrderedEnumerable<ProductProfitDto>
        };

        // An unrecognised column leaves the rows as they are.
        if (sorted == null)
            return;

        // Materialised before Clear because the sort query reads lazily from Products; enumerating
        // it after Clear would yield no rows.
        var ordered = sorted.ToList();
        Products.Clear();
        foreach (var product in ordered)
        {
            Products.Add(product);
        }
    }

    protected override void RestoreDefaultSort()
    {
        // If no sort has run since the last load, _defaultOrder is null and the rows are already
        // in load order, so only the base reset applies. The snapshot is kept afterwards, and
        // later sorts reuse it.
        base.RestoreDefaultSort();
        if (_defaultOrder != null)
        {
            Products.Clear();
            foreach (var product in _defaultOrder)
            {
                Products.Add(product);
            }
        }
    }
}
