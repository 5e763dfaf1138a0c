/*
 * Renders a landscape portfolio report from an InvestmentPortfolioReportData: a shaded summary
 * band with four totals, then a holdings table made of a header row, one striped row per holding
 * and a totals row. ComposeContent is the override that stacks the summary above the table in a
 * column with 12 points of spacing. The document only reads its data. Totals are printed as
 * supplied rather than summed from the holdings, so the caller must pass figures that agree with
 * the rows. Gain/loss colouring always follows the sign of the gain amount, and zero counts as a
 * gain.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services.Reporting.Documents;

public class InvestmentPortfolioReportDocument : BaseReportDocument
{
    private readonly InvestmentPortfolioReportData _data;

    public override string Title => _data.Title;
    /// <summary>
    /// DateTime.Today is read each time Subtitle is accessed, so the date shown is the day the
    /// property is read, not the day the document was constructed.
    /// </summary>
    public override string Subtitle => $"As of {ReportStyles.FormatDate(DateTime.Today)}";
    public override PageOrientation DefaultOrientation => PageOrientation.Landscape;

    public InvestmentPortfolioReportDocument(InvestmentPortfolioReportData data, string? companyName = null)
        : base(companyName)
    {
        // The data object is kept by reference, so changes made to its Holdings list before
        // rendering appear in the output.
        _data = data;
    }

    protected override void ComposeContent(IContainer container)
    {
        container.Column(column =>
        {
            column.Spacing(12);
            column.Item().Element(ComposeSummary);
            column.Item().Element(ComposeHoldingsTable);
        });
    }

    private void ComposeSummary(IContainer container)
    {
        // Both the gain amount and the percent take their colour from TotalGainLoss, not from the
        // percent itself. For example, a total gain of 0 is drawn in SecondaryColor.
        var glColor = _data.TotalGainLoss >= 0 ? ReportStyles.SecondaryColor : ReportStyles.NegativeColor;

        // Four RelativeItem columns with the default weight split the band width equally.
        container.Background(ReportStyles.HeaderBackground).Padding(12).Row(row =>
        {
            row.RelativeItem().Column(col =>
            {
                col.Item().Text("Total Market Value").FontSize(9).FontColor(ReportStyles.TextSecondary);
                col.Item().Text(ReportStyles.FormatCurrency(_data.TotalMarketValue, isTotal: true)).Bold().FontSize(11).FontColor(ReportStyles.PrimaryColor);
            });
            row.RelativeItem().Column(col =>
            {
                col.Item().Text("Cost Basis").FontSize(9).FontColor(ReportStyles.TextSecondary);
                col.Item().Text(ReportStyles.FormatCurrency(_data.TotalCostBasis, isTotal: true)).Bold().FontSize(11).FontColor(ReportStyles.PrimaryColor);
            });
            row.RelativeItem().Column(col =>
            {
                col.Item().Text("Total Gain/Loss").FontSize(9).FontColor(ReportStyles.TextSecondary);
                col.Item().Text(ReportStyles.FormatCurrency(_data.TotalGainLoss, isTotal: true)).Bold().FontSize(11).FontColor(glColor);
            });
            row.RelativeItem().Column(col =>
            {
                col.Item().Text("Gain/Loss %").FontSize(9).FontColor(ReportStyles.TextSecondary);
                col.Item().Text(ReportStyles.FormatPercent(_data.TotalGainLossPercent, showSign: true)).Bold().FontSize(11).FontColor(glColor);
            });
        });
    }

    private void ComposeHoldingsTable(IContainer container)
    {
        container.Column(column =>
        {
            // Header row
            column.Item().Background(ReportStyles.SectionHeaderBg).Padding(6).Row(row =>
            {
                // Column widths are 60, relative 2, relative 1, 70, 80, 100, 100 and 70. The data
                // rows and the totals row repeat this sequence, so changing a width here without
                // changing it there misaligns the columns.
                row.ConstantItem(60).Text("Symbol").Bold().FontSize(9).FontColor(ReportStyles.PrimaryColor);
                row.RelativeItem(2).Text("Name").Bold().FontSize(9).FontColor(ReportStyles.PrimaryColor);
                row.RelativeItem(1).Text("Account").Bold().FontSize(9).FontColor(ReportStyles.PrimaryColor);
                row.ConstantItem(70).AlignRight().Text("Shares").Bold().FontSize(9).FontColor(ReportStyles.PrimaryColor);
                row.ConstantItem(80).AlignRight().Text("Price").Bold().FontSize(9).FontColor(ReportStyles.PrimaryColor);
                row.ConstantItem(100).AlignRight().Text("Market Value").Bold().FontSize(9).FontColor(ReportStyles.PrimaryColor);
                row.ConstantItem(100).AlignRight().Text("Cost Basis").Bold().FontSize(9).FontColor(ReportStyles.PrimaryColor);
                row.ConstantItem(70).AlignRight().Text("Gain/Loss %").Bold().FontSize(9).FontColor(ReportStyles.PrimaryColor);
            });

            // Data rows
            foreach (var (holding, index) in _data.Holdings.Select((h, i) => (h, i)))
            {
                // Odd indexes get the alternate background, so the first holding (index 0) is
                // white, the second is shaded, the third is white again.
                var bg = index % 2 == 1 ? ReportStyles.AlternateRowBg : Colors.White.ToString();
                // A row's percent colour comes from its GainLoss amount, while GainLossPercent is
                // the number that is displayed.
                var glColor = holding.GainLoss >= 0 ? ReportStyles.SecondaryColor : ReportStyles.NegativeColor;

                column.Item().Background(bg).PaddingVertical(4).PaddingHorizontal(6).Row(row =>
                {
                    row.ConstantItem(60).Text(holding.Symbol).Bold().FontSize(10);
                    row.RelativeItem(2).Text(holding.Name).FontSize(10);
                    row.RelativeItem(1).Text(holding.AccountName).FontSize(10).FontColor(ReportStyles.TextSecondary);
                    // N4 prints four decimals with group separators in the current culture. For
                    // example, 1234.5 becomes "1,234.5000" under en-US.
                    row.ConstantItem(70).AlignRight().Text($"{holding.Shares:N4}").FontSize(10);
                    row.ConstantItem(80).AlignRight().Text(ReportStyles.FormatCurrency(holding.PricePerShare, true)).FontSize(10);
                    row.ConstantItem(100).AlignRight().Text(ReportStyles.FormatCurrency(holding.MarketValue, true)).FontSize(10);
                    row.ConstantItem(100).AlignRight().Text(ReportStyles.FormatCurrency(holding.CostBasis, true)).FontSize(10);
                    row.ConstantItem(70).AlignRight().Text(ReportStyles.FormatPercent(holding.GainLossPercent, showSign: true)).FontSize(10).FontColor(glColor);
                });
            }

            // Totals row
            column.Item().BorderTop(2).BorderColor(ReportStyles.PrimaryColor).PaddingTop(6).Background(ReportStyles.HeaderBackground).Padding(6).Row(row =>
            {
                // This uses the same sign rule as the summary band, so the totals percent and the
                // summary figures always share one colour.
                var glColor = _data.TotalGainLoss >= 0 ? ReportStyles.SecondaryColor : ReportStyles.NegativeColor;
                // Empty cells keep each total under its matching header column; removing one
                // shifts every later cell left.
                row.ConstantItem(60).Text("").FontSize(10);
                row.RelativeItem(2).Text("TOTALS").Bold().FontSize(10);
                row.RelativeItem(1).Text("").FontSize(10);
                row.ConstantItem(70).Text("").FontSize(10);
                row.ConstantItem(80).Text("").FontSize(10);
                row.ConstantItem(100).AlignRight().Text(ReportStyles.FormatCurrency(_data.TotalMarketValue, true)).Bold().FontSize(10);
                row.ConstantItem(100).AlignRight().Text(ReportStyles.FormatCurrency(_data.TotalCostBasis, true)).Bold().FontSize(10);
                row.ConstantItem(70).AlignRight().Text(ReportStyles.FormatPercent(_data.TotalGainLossPercent, showSign: true)).Bold().FontSize(10).FontColor(glColor);
            });
        });
    }
}

/// <summary>
/// The totals are independent init-only values and are not derived from Holdings. If Holdings is
/// empty, the table shows only the header and totals rows.
/// </summary>
public class InvestmentPortfolioReportData
{
    public string Title { get; init; } = "Investment Portfolio";
    public List<PortfolioHoldingData> Holdings { get; init; } = [];
    public decimal TotalMarketValue { get; init; }
    public decimal TotalCostBasis { get; init; }
    public decimal TotalGainLoss { get; init; }
    public decimal TotalGainLossPercent { get; init; }
}

public class PortfolioHoldingData
{
    /// <summary>
    /// String members default to empty, so an unset field prints as a blank cell rather than
    /// failing.
    /// </summary>
    public string Symbol { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    /// <summary>
    /// SecurityType is carried on each holding but is never rendered by this document.
    /// </summary>
    public string SecurityType { get; init; } = string.Empty;
    public string AccountName { get; init; } = string.Empty;
    public decimal Shares { get; init; }
    public decimal PricePerShare { get; init; }
    public decimal MarketValue { get; init; }
    public decimal CostBasis { get; init; }
    public decimal GainLoss { get; init; }
    public decimal GainLossPercent { get; init; }
}
