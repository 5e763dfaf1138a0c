/*
 * Renders a landscape PDF report, built with QuestPDF, of marketplace fees month by month from a
 * data object passed to the constructor. ComposeContent stacks a strip of six summary cards and,
 * when there is at least one month, a table under it. The table is a column of rows: a title bar,
 * a header row, one shaded or plain row per month, and a totals row. The cards read ready-made
 * aggregates from the data object, while the totals row sums the month rows itself and derives its
 * own percentages. The header, data and totals rows repeat the same thirteen fixed widths, so a
 * change to one must be made in all three.
 */
using System.Linq;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services.Reporting.Documents;

public class MarketplaceFeeTrendsMonthlyReportDocument : BaseReportDocument
{
    /// <summary>
    /// Every compose method and Subtitle read from this; the constructor does not check it, so a
    /// null here fails only when the document is laid out.
    /// </summary>
    private readonly MarketplaceFeeTrendsMonthlyReportData _data;

    public override string Title => "Fee Trends Over Time";
    public override string Subtitle => _data.PeriodLabel;
    /// <summary>
    /// The thirteen table columns have fixed widths adding up to 683 points, so the table needs a
    /// wide page.
    /// </summary>
    public override PageOrientation DefaultOrientation => PageOrientation.Landscape;

    /// <summary>
    /// The optional company name goes only to the base class; this class never reads it.
    /// </summary>
    public MarketplaceFeeTrendsMonthlyReportDocument(MarketplaceFeeTrendsMonthlyReportData data, string? companyName = null)
        : base(companyName)
    {
        _data = data;
    }

    protected override void ComposeContent(IContainer container)
    {
        container.Column(column =>
        {
            // Puts 12 points between the card strip and the table.
            column.Spacing(12);

            column.Item().Element(ComposeSummary);

            // With no months the whole table, including its header and totals, is left out, but
            // the summary cards still render.
            if (_data.Months.Count > 0)
                column.Item().Element(ComposeMonthlyTable);
        });
    }

    // -----------------------------------------------------------------------
    // Summary card strip
    // -----------------------------------------------------------------------

    private void ComposeSummary(IContainer container)
    {
        // Each card is a relative item of weight 1, so all six share the leftover width equally
        // after the 8-point spacers.
        container.Row(row =>
        {
            // Avg Monthly Fees
            row.RelativeItem(1).Background(ReportStyles.SectionHeaderBg).Padding(10).Column(col =>
            {
                col.Item().Text("AVG MONTHLY FEES").FontSize(9).FontColor(ReportStyles.TextSecondary);
                // Fee amounts use the negative colour throughout, both on the cards and in the
                // table.
                col.Item().PaddingTop(4).Text(ReportStyles.FormatCurrency(_data.AvgMonthlyFees, abbreviate: true)).FontSize(14).Bold().FontColor(ReportStyles.NegativeColor);
            });
            row.ConstantItem(8);

            // Avg Fee % of Gross
            row.RelativeItem(1).Background(ReportStyles.SectionHeaderBg).Padding(10).Column(col =>
            {
                col.Item().Text("AVG FEE %").FontSize(9).FontColor(ReportStyles.TextSecondary);
                // F1 keeps one decimal, so 12.36 shows as "12.4%".
                col.Item().PaddingTop(4).Text($"{_data.AvgFeePercent:F1}%").FontSize(14).Bold().FontColor(ReportStyles.PrimaryColor);
            });
            row.ConstantItem(8);

            // Total Fees
            row.RelativeItem(1).Background(ReportStyles.SectionHeaderBg).Padding(10).Column(col =>
            {
                col.Item().Text("TOTAL FEES").FontSize(9).FontColor(ReportStyles.TextSecondary);
                col.Item().PaddingTop(4).Text(ReportStyles.FormatCurrency(_data.TotalFees, abbreviate: true)).FontSize(14).Bold().FontColor(ReportStyles.NegativeColor);
            });
            row.ConstantItem(8);

            // Total Gross Sales (context)
            row.RelativeItem(1).Background(ReportStyles.SectionHeaderBg).Padding(10).Column(col =>
            {
                col.Item().Text("TOTAL GROSS SALES").FontSize(9).FontColor(ReportStyles.TextSecondary);
                col.Item().PaddingTop(4).Text(ReportStyles.FormatCurrency(_data.TotalGrossSales, abbreviate: true)).FontSize(14).Bold().FontColor(ReportStyles.SecondaryColor);
            });
            row.ConstantItem(8);

            // Overall Fee % of Gross
            row.RelativeItem(1).Background(ReportStyles.SectionHeaderBg).Padding(10).Column(col =>
            {
                col.Item().Text("OVERALL FEE %").FontSize(9).FontColor(ReportStyles.TextSecondary);
                col.Item().PaddingTop(4).Text($"{_data.OverallFeePercent:F1}%").FontSize(14).Bold().FontColor(ReportStyles.PrimaryColor);
            });
            // A spacer follows every card but the last, giving five gaps for six cards.
            row.ConstantItem(8);

            // Months Count
            row.RelativeItem(1).Background(ReportStyles.SectionHeaderBg).Padding(10).Column(col =>
            {
                col.Item().Text("MONTHS").FontSize(9).FontColor(ReportStyles.TextSecondary);
                // Shows the data's own MonthCount, not the number of rows in Months.
                col.Item().PaddingTop(4).Text(_data.MonthCount.ToString()).FontSize(14).Bold().FontColor(ReportStyles.TextPrimary);
            });
        });
    }

    // -----------------------------------------------------------------------
    // Monthly breakdown table with totals row
    // -----------------------------------------------------------------------

    private void ComposeMonthlyTable(IContainer container)
    {
        // Columns line up only because every row uses the same ConstantItem widths in the same
        // order.
        container.Column(column =>
        {
            column.Item().Background(ReportStyles.SectionHeaderBg).Padding(6)
                .Text("MONTHLY FEE TRENDS")
                .FontSize(11).Bold().FontColor(ReportStyles.PrimaryColor);

            // Header row
            column.Item().PaddingTop(4).BorderBottom(1).BorderColor(ReportStyles.BorderColor)
                .PaddingBottom(4).Row(row => ComposeHeaderRow(row));

            // Data rows with alternating background
            var rowIndex = 0;
            // Rows appear in the order Months already has; nothing here sorts them.
            foreach (var month in _data.Months)
            {
                // Rows at odd indexes (the second, fourth and so on) get the alternate shade. The
                // cast gives both branches of the conditional the same Color type.
                var bg = rowIndex % 2 == 1
                    ? QuestPDF.Infrastructure.Color.FromHex(ReportStyles.AlternateRowBg)
                    : (QuestPDF.Infrastructure.Color)Colors.Transparent;

                var localMonth = month;
                // The lambda captures localMonth, so each row renders its own month.
                column.Item().Background(bg).PaddingVertical(2).Row(row => ComposeDataRow(row, localMonth));
                rowIndex++;
            }

            // Totals row
            column.Item().BorderTop(1).BorderColor(ReportStyles.BorderColor).PaddingTop(2)
                .Background(ReportStyles.HeaderBackground)
                .PaddingVertical(4).Row(row => ComposeTotalsRow(row));
        });
    }

    /// <summary>
    /// Thirteen columns; each width here must match the same position in ComposeDataRow and
    /// ComposeTotalsRow.
    /// </summary>
    private void ComposeHeaderRow(RowDescriptor row)
    {
        float fs = 9;

        row.ConstantItem(55).Text("Month").FontSize(fs).Bold();
        row.ConstantItem(62).AlignRight().Text("Gross").FontSize(fs).Bold();
        row.ConstantItem(55).AlignRight().Text("Referral").FontSize(fs).Bold();
        row.ConstantItem(55).AlignRight().Text("Fulfill.").FontSize(fs).Bold();
        row.ConstantItem(52).AlignRight().Text("Advert.").FontSize(fs).Bold();
        row.ConstantItem(50).AlignRight().Text("Storage").FontSize(fs).Bold();
        row.ConstantItem(50).AlignRight().Text("Other").FontSize(fs).Bold();
        row.ConstantItem(62).AlignRight().Text("Tot Fees").FontSize(fs).Bold();
        row.ConstantItem(40).AlignRight().Text("Fee%").FontSize(fs).Bold();
        row.ConstantItem(62).AlignRight().Text("Net Profit").FontSize(fs).Bold();
        row.ConstantItem(40).AlignRight().Text("Mrgn").FontSize(fs).Bold();
        row.ConstantItem(58).AlignRight().Text("MoM Δ").FontSize(fs).Bold();
        row.ConstantItem(42).AlignRight().Text("MoM%").FontSize(fs).Bold();
    }

    /// <summary>
    /// Static because it reads only the month passed in, not the report data.
    /// </summary>
    private static void ComposeDataRow(RowDescriptor row, FeeTrendsMonthlyRowData month)
    {
        float fontSize = 9;

        row.ConstantItem(55).Text(month.Label).FontSize(fontSize);
        row.ConstantItem(62).AlignRight().Text(ReportStyles.FormatCurrency(month.GrossSales, abbreviate: true)).FontSize(fontSize);
        row.ConstantItem(55).AlignRight().Text(ReportStyles.FormatCurrency(month.ReferralFees, abbreviate: true)).FontSize(fontSize).FontColor(ReportStyles.NegativeColor);
        row.ConstantItem(55).AlignRight().Text(ReportStyles.FormatCurrency(month.FulfillmentFees, abbreviate: true)).FontSize(fontSize).FontColor(ReportStyles.NegativeColor);
        row.ConstantItem(52).AlignRight().Text(ReportStyles.FormatCurrency(month.AdvertisingFees, abbreviate: true)).FontSize(fontSize).FontColor(ReportStyles.NegativeColor);
        row.ConstantItem(50).AlignRight().Text(ReportStyles.FormatCurrency(month.StorageFees, abbreviate: true)).FontSize(fontSize).FontColor(ReportStyles.NegativeColor);
        row.ConstantItem(50).AlignRight().Text(ReportStyles.FormatCurrency(month.OtherFees, abbreviate: true)).FontSize(fontSize).FontColor(ReportStyles.NegativeColor);
        row.ConstantItem(62).AlignRight().Text(ReportStyles.FormatCurrency(month.TotalFees, abbreviate: true)).FontSize(fontSize).Bold().FontColor(ReportStyles.NegativeColor);
        row.ConstantItem(40).AlignRight().Text($"{month.FeePercentOfGross:F1}%").FontSize(fontSize);
        // A net profit of exactly zero takes the positive colour.
        row.ConstantItem(62).AlignRight().Text(ReportStyles.FormatCurrency(month.NetProfit, abbreviate: true))
            .FontSize(fontSize)
            .FontColor(month.NetProfit >= 0 ? ReportStyles.SecondaryColor : ReportStyles.NegativeColor);
        row.ConstantItem(40).AlignRight().Text($"{month.MarginPercent:F1}%").FontSize(fontSize);
        // A month with no delta shows an em dash instead of an amount.
        row.ConstantItem(58).AlignRight().Text(month.TotalFeesDelta.HasValue ? ReportStyles.FormatCurrency(month.TotalFeesDelta.Value, abbreviate: true) : "—").FontSize(fontSize);
        row.ConstantItem(42).AlignRight().Text(text =>
        {
            if (month.TotalFeesDeltaPercent.HasValue)
            {
                // A fee increase is coloured as bad. For example, +5 gets the negative colour,
                // while 0 or −3 gets the secondary colour.
                var color = month.TotalFeesDeltaPercent.Value > 0 ? ReportStyles.NegativeColor : ReportStyles.SecondaryColor;
                text.Span(ReportStyles.FormatPercent(month.TotalFeesDeltaPercent.Value, signed: true)).FontSize(fontSize).FontColor(color);
            }
            else
            {
                text.Span("—").FontSize(fontSize).FontColor(ReportStyles.TextSecondary);
            }
        });
    }

    private void ComposeTotalsRow(RowDescriptor row)
    {
        float fs = 9;
        // Totals are rebuilt from the month rows rather than taken from the summary figures, so
        // they always match the rows shown above them.
        var totalGross = _data.Months.Sum(m => m.GrossSales);
        var totalReferral = _data.Months.Sum(m => m.ReferralFees);
        var totalFulfill = _data.Months.Sum(m => m.FulfillmentFees);
        var totalAdv = _data.Months.Sum(m => m.AdvertisingFees);
        var totalStorage = _data.Months.Sum(m => m.StorageFees);
        var totalOther = _data.Months.Sum(m => m.OtherFees);
        var totalFees = _data.Months.Sum(m => m.TotalFees);
        var totalNetProfit = _data.Months.Sum(m => m.NetProfit);
        // The guard avoids a decimal DivideByZeroException when gross is zero and prints 0.0%
        // instead. For example, fees of 1,500 on gross of 10,000 give 15.0%.
        var overallFeePercent = totalGross != 0 ? (totalFees / totalGross * 100m) : 0m;
        // Same guard for margin. For example, net profit of −2,000 on gross of 10,000 gives
        // −20.0%.
        var overallMargin = totalGross != 0 ? (totalNetProfit / totalGross * 100m) : 0m;

        row.ConstantItem(55).Text("Total").FontSize(fs).Bold();
        row.ConstantItem(62).AlignRight().Text(ReportStyles.FormatCurrency(totalGross, abbreviate: true)).FontSize(fs).Bold();
        row.ConstantItem(55).AlignRight().Text(ReportStyles.FormatCurrency(totalReferral, abbreviate: true)).FontSize(fs).Bold().FontColor(ReportStyles.NegativeColor);
        row.ConstantItem(55).AlignRight().Text(ReportStyles.FormatCurrency(totalFulfill, abbreviate: true)).FontSize(fs).Bold().FontColor(ReportStyles.NegativeColor);
        row.ConstantItem(52).AlignRight().Text(ReportStyles.FormatCurrency(totalAdv, abbreviate: true)).FontSize(fs).Bold().FontColor(ReportStyles.NegativeColor);
        row.ConstantItem(50).AlignRight().Text(ReportStyles.FormatCurrency(totalStorage, abbreviate: true)).FontSize(fs).Bold().FontColor(ReportStyles.NegativeColor);
        row.ConstantItem(50).AlignRight().Text(ReportStyles.FormatCurrency(totalOther, abbreviate: true)).FontSize(fs).Bold().FontColor(ReportStyles.NegativeColor);
        row.ConstantItem(62).AlignRight().Text(ReportStyles.FormatCurrency(totalFees, abbreviate: true)).FontSize(fs).Bold().FontColor(ReportStyles.NegativeColor);
        row.ConstantItem(40).AlignRight().Text($"{overallFeePercent:F1}%").FontSize(fs).Bold();
        row.ConstantItem(62).AlignRight().Text(ReportStyles.FormatCurrency(totalNetProfit, abbreviate: true)).FontSize(fs).Bold().FontColor(totalNetProfit >= 0 ? ReportStyles.SecondaryColor : ReportStyles.NegativeColor);
        row.ConstantItem(40).AlignRight().Text($"{overallMargin:F1}%").FontSize(fs).Bold();
        // The empty items keep the last two column widths, so the totals row spans the same 683
        // points as the other rows.
        row.ConstantItem(58); // no delta for totals
        row.ConstantItem(42); // no delta% for totals
    }
}
