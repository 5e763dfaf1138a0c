/*
 * Renders a landscape PDF of marketplace fee totals with QuestPDF. ComposeContent stacks a summary
 * band, then a fee-category table, then a platform table. Each table is added only when its list
 * has entries. All sections read the one MarketplaceFeeTrendsReportData given to the constructor;
 * its init-only properties are set when it is created and cannot change afterward. Both tables
 * alternate row shading, print "—" where a prior value is missing, and draw positive changes in
 * the negative color.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services.Reporting.Documents;

/// <summary>
/// PDF report document for Marketplace Fee Trends with summary and fee breakdown table.
/// Uses landscape orientation for a wide table layout.
/// </summary>
public class MarketplaceFeeTrendsReportDocument : BaseReportDocument
{
    /// <summary>
    /// Source of every printed value. The constructor stores the reference as given without a
    /// check, so a null argument only fails later, when Subtitle or a compose method reads from it.
    /// </summary>
    private readonly MarketplaceFeeTrendsReportData _data;

    public override string Title => "Marketplace Fee Trends";
    public override string Subtitle => _data.PeriodLabel;
    /// <summary>
    /// The fee table's fixed columns take 100+80+100+80+60 = 420 points before the relative
    /// category column gets any width, so it needs the wider landscape page.
    /// </summary>
    public override PageOrientation DefaultOrientation => PageOrientation.Landscape;

    /// <summary>
    /// The company name is optional and is passed straight to the base class; this class does not
    /// use it itself.
    /// </summary>
    public MarketplaceFeeTrendsReportDocument(
        MarketplaceFeeTrendsReportData data,
        string? companyName = null)
        : base(companyName)
    {
        _data = data;
    }

    /// <summary>
    /// The 12-point spacing separates the sections. An empty FeeCards or PlatformComparisons list
    /// drops that whole section, including its header bar, not just its rows.
    /// </summary>
    protected override void ComposeContent(IContainer container)
    {
        container.Column(column =>
        {
            column.Spacing(12);

            // Summary Cards
            column.Item().Element(ComposeSummary);

            // Fee Breakdown Cards
            if (_data.FeeCards.Count > 0)
            {
                column.Item().Element(ComposeFeeCards);
            }

            // Platform Comparison
            if (_data.PlatformComparisons.Count > 0)
            {
                column.Item().Element(ComposePlatformComparison);
            }
        });
    }

    /// <summary>
    /// Three RelativeItem cells with equal weight split the band's width evenly. The percent is
    /// printed as given with a "%" appended and no scaling, so a value of 12.34 shows as "12.3%",
    /// while 0.1234 would show as "0.1%".
    /// </summary>
    private void ComposeSummary(IContainer container)
    {
        container
            .Background(ReportStyles.HeaderBackground)
            .Padding(10)
            .Row(row =>
            {
                row.RelativeItem().Column(col =>
                {
                    col.Item().Text("TOTAL FEES").FontSize(9).FontColor(ReportStyles.TextSecondary);
                    col.Item().Text(ReportStyles.FormatCurrency(_data.TotalFees, true))
                        .FontSize(14).Bold().FontColor(ReportStyles.NegativeColor);
                });

                row.RelativeItem().Column(col =>
                {
                    col.Item().Text("TOTAL GROSS").FontSize(9).FontColor(ReportStyles.TextSecondary);
                    col.Item().Text(ReportStyles.FormatCurrency(_data.TotalGross, true))
                        .FontSize(14).Bold().FontColor(ReportStyles.SecondaryColor);
                });

                row.RelativeItem().Column(col =>
                {
                    col.Item().Text("FEE % OF GROSS").FontSize(9).FontColor(ReportStyles.TextSecondary);
                    col.Item().Text($"{_data.FeesAsPercentOfGross:F1}%")
                        .FontSize(14).Bold().FontColor(ReportStyles.PrimaryColor);
                });
            });
    }

    private void ComposeFeeCards(IContainer container)
    {
        container.Column(column =>
        {
            // Header
            column.Item()
                .Background(ReportStyles.SectionHeaderBg)
                .Padding(6)
                .Text("FEE BREAKDOWN BY CATEGORY")
                .Bold()
                .FontSize(11)
                .FontColor(ReportStyles.PrimaryColor);

            // Column headers
            column.Item()
                .PaddingTop(4)
                .BorderBottom(1)
                .BorderColor(ReportStyles.BorderColor)
                .PaddingBottom(4)
                .Row(row =>
            {
                // Header widths here must match the data row widths below, or the columns will not
                // line up. RelativeItem(2) takes whatever width the constant columns leave.
                row.RelativeItem(2).Text("Fee Category").Bold().FontSize(9);
                row.ConstantItem(100).AlignRight().Text("Current Period").Bold().FontSize(9);
                row.ConstantItem(80).AlignRight().Text("% of Gross").Bold().FontSize(9);
                row.ConstantItem(100).AlignRight().Text("Prior Period").Bold().FontSize(9);
                row.ConstantItem(80).AlignRight().Text("Change %").Bold().FontSize(9);
                row.ConstantItem(60).AlignCenter().Text("Trend").Bold().FontSize(9);
            });

            // Data rows
            bool useAltRow = false;
            foreach (var card in _data.FeeCards)
            {
                var bgColor = useAltRow
                    ? QuestPDF.Infrastructure.Color.FromHex(ReportStyles.AlternateRowBg)
                    : Colors.White;

                column.Item().Background(bgColor).PaddingVertical(3).Row(row =>
                {
                    row.RelativeItem(2).Text(card.FeeCategory).FontSize(10);
                    row.ConstantItem(100).AlignRight()
                        .Text(ReportStyles.FormatCurrency(card.CurrentPeriodTotal, true))
                        .FontSize(10).FontColor(ReportStyles.NegativeColor);
                    row.ConstantItem(80).AlignRight()
                        .Text($"{card.PercentOfGross:F1}%").FontSize(10);
                    // A null prior total prints an em dash instead of a currency value.
                    row.ConstantItem(100).AlignRight()
                        .Text(card.PriorPeriodTotal.HasValue
                            ? ReportStyles.FormatCurrency(card.PriorPeriodTotal.Value, true)
                            : "—")
                        .FontSize(10);
                    // Fee growth is bad news, so only a change above zero uses the negative color.
                    // A zero, negative or null change uses the secondary color.
                    row.ConstantItem(80).AlignRight()
                        .Text(ReportStyles.FormatPercent(card.ChangePercent, true)).FontSize(10)
                        .FontColor(card.ChangePercent.HasValue && card.ChangePercent.Value > 0
                            ? ReportStyles.NegativeColor
                            : ReportStyles.SecondaryColor);
                    // Exact, case-sensitive match: "up" gives ▲ and "down" gives ▼. Anything else,
                    // including the default "flat", "Up" or an empty string, shows a dash.
                    row.ConstantItem(60).AlignCenter()
                        .Text(card.TrendDirection == "up" ? "▲" : card.TrendDirection == "down" ? "▼" : "—")
                        .FontSize(10);
                });

                useAltRow = !useAltRow;
            }
        });
    }

    /// <summary>
    /// Built the same way as the category table, with its own header and alternating rows. Rates
    /// are printed to two decimals with "%" appended, so 8.5 shows as "8.50%".
    /// </summary>
    private void ComposePlatformComparison(IContainer container)
    {
        container.Column(column =>
        {
            // Header
            column.Item()
                .Background(ReportStyles.SectionHeaderBg)
                .Padding(6)
                .Text("PLATFORM FEE COMPARISON")
                .Bold()
                .FontSize(11)
                .FontColor(ReportStyles.PrimaryColor);

            // Column headers
            column.Item()
                .PaddingTop(4)
                .BorderBottom(1)
                .BorderColor(ReportStyles.BorderColor)
                .PaddingBottom(4)
                .Row(row =>
            {
                row.RelativeItem(2).Text("Platform").Bold().FontSize(9);
                row.ConstantItem(100).AlignRight().Text("Gross Sales").Bold().FontSize(9);
                row.ConstantItem(100).AlignRight().Text("Total Fees").Bold().FontSize(9);
                row.ConstantItem(90).AlignRight().Text("Effective Rate").Bold().FontSize(9);
                row.ConstantItem(90).AlignRight().Text("Prior Rate").Bold().FontSize(9);
                row.ConstantItem(80).AlignRight().Text("Rate Change").Bold().FontSize(9);
            });

            // Data rows
            bool useAltRow = false;
            foreach (var platform in _data.PlatformComparisons)
            {
                var bgColor = useAltRow
                    ? QuestPDF.Infrastructure.Color.FromHex(ReportStyles.AlternateRowBg)
                    : Colors.White;

                column.Item().Background(bgColor).PaddingVertical(3).Row(row =>
                {
                    row.RelativeItem(2).Text(platform.PlatformName).FontSize(10);
                    row.ConstantItem(100).AlignRight()
                        .Text(ReportStyles.FormatCurrency(platform.GrossSales, true)).FontSize(10);
                    row.ConstantItem(100).AlignRight()
                        .Text(ReportStyles.FormatCurrency(platform.TotalFees, true)).FontSize(10)
                        .FontColor(ReportStyles.NegativeColor);
                    row.ConstantItem(90).AlignRight()
                        .Text($"{platform.EffectiveFeeRate:F2}%").FontSize(10);
                    // A missing prior rate prints an em dash, matching the prior-total column in
                    // the category table.
                    row.ConstantItem(90).AlignRight()
                        .Text(platform.PriorEffectiveFeeRate.HasValue
                            ? $"{platform.PriorEffectiveFeeRate.Value:F2}%"
                            : "—")
                        .FontSize(10);
                    // The coloring follows the same rule as the category change column: a rate
                    // rise above zero uses the negative color, and a fall, zero or null uses the
                    // secondary color.
                    row.ConstantItem(80).AlignRight()
                        .Text(ReportStyles.FormatPercent(platform.RateChangePercent, true)).FontSize(10)
                        .FontColor(platform.RateChangePercent.HasValue && platform.RateChangePercent.Value > 0
                            ? ReportStyles.NegativeColor
                            : ReportStyles.SecondaryColor);
                });

                useAltRow = !useAltRow;
            }
        });
    }
}

/// <summary>
/// Data model for the marketplace fee trends PDF report.
/// </summary>
public class MarketplaceFeeTrendsReportData
{
    public string PeriodLabel { get; init; } = string.Empty;
    public decimal TotalFees { get; init; }
    public decimal TotalGross { get; init; }
    /// <summary>
    /// Read as a percentage already scaled to 0–100, since the summary appends "%" without
    /// multiplying.
    /// </summary>
    public decimal FeesAsPercentOfGross { get; init; }
    public List<FeeTrendsCardData> FeeCards { get; init; } = new();
    public List<PlatformComparisonData> PlatformComparisons { get; init; } = new();
}

/// <summary>
/// A single fee category trend card row.
/// </summary>
public class FeeTrendsCardData
{
    public string FeeCategory { get; init; } = string.Empty;
    public decimal CurrentPeriodTotal { get; init; }
    public decimal PercentOfGross { get; init; }
    public decimal? PriorPeriodTotal { get; init; }
    public decimal? ChangePercent { get; init; }
    /// <summary>
    /// This default matches neither "up" nor "down", so a card left at "flat" renders the dash
    /// trend mark.
    /// </summary>
    public string TrendDirection { get; init; } = "flat";
}

/// <summary>
/// A single platform fee comparison row.
/// </summary>
public class PlatformComparisonData
{
    public string PlatformName { get; init; } = string.Empty;
    public decimal GrossSales { get; init; }
    public decimal TotalFees { get; init; }
    public decimal EffectiveFeeRate { get; init; }
    public decimal? PriorEffectiveFeeRate { get; init; }
    /// <summary>
    /// Null prints through ReportStyles.FormatPercent and is colored with the secondary color.
    /// </summary>
    public decimal? RateChangePercent { get; init; }
}
