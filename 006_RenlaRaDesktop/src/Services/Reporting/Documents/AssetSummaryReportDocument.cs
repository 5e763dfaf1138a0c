/*
 * Builds a QuestPDF asset summary. The base report document calls ComposeContent, which stacks a
 * four-figure summary band above a per-asset table that ends in a totals row. Every figure is read
 * as given from a prefilled AssetSummaryReportData: this class only formats and lays out values
 * and never sums or derives them. So the totals it prints are the caller's and are not checked
 * against the rows. Gain/loss values are coloured by sign, and table rows alternate their
 * background.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services.Reporting.Documents;

/// <summary>
/// Asset summary report document showing all assets and their linked debt.
/// </summary>
public class AssetSummaryReportDocument : BaseReportDocument
{
    /// <summary>
    /// Set once in the constructor and read by every compose step.
    /// </summary>
    private readonly AssetSummaryReportData _data;

    public override string Title => _data.Title;
    /// <summary>
    /// DateTime.Today is read each time the property is read, so the date shows when the PDF is
    /// rendered, not when the data was gathered.
    /// </summary>
    public override string Subtitle => $"As of {ReportStyles.FormatDate(DateTime.Today)}";
    public override PageOrientation DefaultOrientation => PageOrientation.Portrait;

    /// <summary>
    /// The company name, null by default, goes straight to the base class.
    /// </summary>
    public AssetSummaryReportDocument(AssetSummaryReportData data, string? companyName = null)
        : base(companyName)
    {
        _data = data;
    }

    protected override void ComposeContent(IContainer container)
    {
        container.Column(column =>
        {
            // Puts 12 points between the summary band and the table.
            column.Spacing(12);

            // Summary
            column.Item().Element(ComposeSummary);

            // Asset Table
            column.Item().Element(ComposeAssetTable);
        });
    }

    private void ComposeSummary(IContainer container)
    {
        // The four RelativeItem columns have equal weight, so they split the band's width evenly.
        container.Background(ReportStyles.HeaderBackground).Padding(12).Row(row =>
        {
            row.RelativeItem().Column(col =>
            {
                col.Item().Text("Total Value").FontSize(9).FontColor(ReportStyles.TextSecondary);
                col.Item().Text(ReportStyles.FormatCurrency(_data.TotalAssetValue, showSymbol: true))
                    .FontSize(11).Bold().FontColor(ReportStyles.PrimaryColor);
            });
            row.RelativeItem().Column(col =>
            {
                col.Item().Text("Purchase Cost").FontSize(9).FontColor(ReportStyles.TextSecondary);
                col.Item().Text(ReportStyles.FormatCurrency(_data.TotalPurchaseCost, showSymbol: true))
                    .FontSize(11).Bold().FontColor(ReportStyles.PrimaryColor);
            });
            row.RelativeItem().Column(col =>
            {
                col.Item().Text("Gain/Loss").FontSize(9).FontColor(ReportStyles.TextSecondary);
                // Zero counts as a gain: 0 gets SecondaryColor, while -150 gets NegativeColor.
                var color = _data.TotalGainLoss >= 0 ? ReportStyles.SecondaryColor : ReportStyles.NegativeColor;
                col.Item().Text(ReportStyles.FormatCurrency(_data.TotalGainLoss, showSymbol: true))
                    .FontSize(11).Bold().FontColor(color);
            });
            row.RelativeItem().Column(col =>
            {
                col.Item().Text("Net Equity").FontSize(9).FontColor(ReportStyles.TextSecondary);
                col.Item().Text(ReportStyles.FormatCurrency(_data.TotalNetEquity, showSymbol: true))
                    .FontSize(11).Bold().FontColor(ReportStyles.PrimaryColor);
            });
        });
    }

    private void ComposeAssetTable(IContainer container)
    {
        container.Column(column =>
        {
            // Header
            column.Item().Background(ReportStyles.SectionHeaderBg).Padding(6).Row(row =>
            {
                // Column widths must stay the same in the header, data and totals rows, or the
                // columns drift apart. The five constant columns take 85×4+65 = 405 points, and
                // the two relative columns share the rest 2:1.
                row.RelativeItem(2).Text("Asset Name").FontSize(9).Bold().FontColor(ReportStyles.PrimaryColor);
                row.RelativeItem(1).Text("Type").FontSize(9).Bold().FontColor(ReportStyles.PrimaryColor);
                row.ConstantItem(85).AlignRight().Text("Purchase").FontSize(9).Bold().FontColor(ReportStyles.PrimaryColor);
                row.ConstantItem(85).AlignRight().Text("Est. Value").FontSize(9).Bold().FontColor(ReportStyles.PrimaryColor);
                row.ConstantItem(65).AlignRight().Text("Gain/Loss %").FontSize(9).Bold().FontColor(ReportStyles.PrimaryColor);
                row.ConstantItem(85).AlignRight().Text("Linked Debt").FontSize(9).Bold().FontColor(ReportStyles.PrimaryColor);
                row.ConstantItem(85).AlignRight().Text("Net Equity").FontSize(9).Bold().FontColor(ReportStyles.PrimaryColor);
            });

            // Uses an indexed loop so that the row's parity picks its background. An empty list
            // renders just the header and the totals row.
            for (int i = 0; i < _data.Assets.Count; i++)
            {
                var asset = _data.Assets[i];
                // Row 0 is white, row 1 uses AlternateRowBg, row 2 is white again, and so on.
                var bgColor = i % 2 == 1 ? ReportStyles.AlternateRowBg : Colors.White.ToString();
                var glColor = asset.GainLoss >= 0 ? ReportStyles.SecondaryColor : ReportStyles.NegativeColor;

                column.Item().Background(bgColor).PaddingVertical(4).PaddingHorizontal(6).Row(row =>
                {
                    row.RelativeItem(2).Text(asset.Name).FontSize(10);
                    row.RelativeItem(1).Text(asset.AssetType).FontSize(10).FontColor(ReportStyles.TextSecondary);
                    // Rows call FormatCurrency with its default symbol setting, whereas the
                    // summary band passes showSymbol: true.
                    row.ConstantItem(85).AlignRight().Text(ReportStyles.FormatCurrency(asset.PurchasePrice)).FontSize(10);
                    row.ConstantItem(85).AlignRight().Text(ReportStyles.FormatCurrency(asset.EstimatedValue)).FontSize(10);
                    // The value is printed unscaled with one decimal place in the current culture:
                    // 12.345 shows as "12.3%". A fraction such as 0.12 would show as "0.1%".
                    row.ConstantItem(65).AlignRight().Text($"{asset.GainLossPercent:F1}%").FontSize(10).FontColor(glColor);
                    row.ConstantItem(85).AlignRight().Text(ReportStyles.FormatCurrency(asset.LinkedDebt)).FontSize(10);
                    row.ConstantItem(85).AlignRight().Text(ReportStyles.FormatCurrency(asset.NetEquity)).FontSize(10).Bold();
                });
            }

            // Totals
            column.Item().BorderTop(2).BorderColor(ReportStyles.PrimaryColor).PaddingTop(6).Background(ReportStyles.HeaderBackground).Padding(6)
                .Row(row =>
                {
                    row.RelativeItem(2).Text("TOTALS").FontSize(10).Bold();
                    // Empty cells keep later columns in line with the header; the Type and
                    // percentage columns have no total.
                    row.RelativeItem(1).Text("").FontSize(10);
                    row.ConstantItem(85).AlignRight().Text(ReportStyles.FormatCurrency(_data.TotalPurchaseCost)).FontSize(10).Bold();
                    row.ConstantItem(85).AlignRight().Text(ReportStyles.FormatCurrency(_data.TotalAssetValue)).FontSize(10).Bold();
                    row.ConstantItem(65).Text("").FontSize(10);
                    row.ConstantItem(85).AlignRight().Text(ReportStyles.FormatCurrency(_data.TotalLinkedDebt)).FontSize(10).Bold();
                    row.ConstantItem(85).AlignRight().Text(ReportStyles.FormatCurrency(_data.TotalNetEquity)).FontSize(10).Bold();
                });
        });
    }
}

/// <summary>
/// Data model for asset summary report.
/// </summary>
public class AssetSummaryReportData
{
    public string Title { get; init; } = "Property & Asset Summary";
    /// <summary>
    /// List order is the printed row order. The default is an empty list, so the table loop never
    /// sees null unless a caller assigns null.
    /// </summary>
    public List<AssetItemData> Assets { get; init; } = new();
    public decimal TotalAssetValue { get; init; }
    public decimal TotalPurchaseCost { get; init; }
    /// <summary>
    /// Appears only in the summary band; the table's totals row shows no gain/loss figure.
    /// </summary>
    public decimal TotalGainLoss { get; init; }
    public decimal TotalLinkedDebt { get; init; }
    public decimal TotalNetEquity { get; init; }
}

public class AssetItemData
{
    public string Name { get; init; } = string.Empty;
    public string AssetType { get; init; } = string.Empty;
    public decimal PurchasePrice { get; init; }
    public decimal EstimatedValue { get; init; }
    public decimal GainLoss { get; init; }
    /// <summary>
    /// Expected in percent units, since the table appends "%" without multiplying.
    /// </summary>
    public decimal GainLossPercent { get; init; }
    public decimal LinkedDebt { get; init; }
    public decimal NetEquity { get; init; }
}
