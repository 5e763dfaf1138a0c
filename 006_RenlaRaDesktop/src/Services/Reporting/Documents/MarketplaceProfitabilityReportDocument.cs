/*
 * Lays out a landscape PDF profitability report with QuestPDF from one prebuilt data object.
 * ComposeContent stacks the sections top to bottom: a per-channel table, a totals band, and then a
 * fee waterfall and a Schedule C summary, each only when its list has entries. Every figure is
 * read ready-made from _data. The code here only formats those figures, as currency through
 * ReportStyles.FormatCurrency or as percentages with one decimal, and shades alternate channel
 * rows.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services.Reporting.Documents;

/// <summary>
/// Supplies the title, subtitle, orientation and body content that BaseReportDocument asks for; the
/// optional company name is passed straight to the base constructor.
/// </summary>
public class MarketplaceProfitabilityReportDocument : BaseReportDocument
{
    /// <summary>
    /// Set once in the constructor and only read afterwards; every section and the Title and
    /// Subtitle overrides draw from it.
    /// </summary>
    private readonly MarketplaceProfitabilityReportData _data;

    public override string Title => _data.Title;
    public override string Subtitle => _data.PeriodLabel;
    /// <summary>
    /// The channel table's fixed columns add up to 620 points (80+70+75+70+65+60+65+80+55), plus
    /// the relative Channel column, so it needs the wider landscape page.
    /// </summary>
    public override PageOrientation DefaultOrientation => PageOrientation.Landscape;

    public MarketplaceProfitabilityReportDocument(MarketplaceProfitabilityReportData data, string? companyName = null)
        : base(companyName)
    {
        // data is stored without a null check, so a null here only fails later, when Title is read
        // or the content is composed.
        _data = data;
    }

    /// <summary>
    /// Sections go into one column 12 points apart, in a fixed order: the channel table and totals
    /// always appear, and the two optional sections follow them.
    /// </summary>
    protected override void ComposeContent(IContainer container)
    {
        container.Column(column =>
        {
            column.Spacing(12);
            column.Item().Element(ComposeChannelTable);
            column.Item().Element(ComposeTotals);
            // An empty list skips the whole section, including its header bar, so no heading is
            // drawn without rows beneath it.
            if (_data.WaterfallSteps.Count > 0)
                column.Item().Element(ComposeFeeWaterfall);
            if (_data.ScheduleCLines.Count > 0)
                column.Item().Element(ComposeScheduleC);
        });
    }

    private void ComposeChannelTable(IContainer container)
    {
        container.Column(column =>
        {
            column.Item().Background(ReportStyles.SectionHeaderBg).Padding(6).Text("PER-CHANNEL PROFITABILITY")
                .FontSize(11).Bold().FontColor(ReportStyles.PrimaryColor);

            // Each header cell's width must match the data cell in the same position below, or the
            // columns drift out of line.
            column.Item().PaddingTop(4).BorderBottom(1).BorderColor(ReportStyles.BorderColor).PaddingBottom(4).Row(row =>
            {
                row.RelativeItem(2f).Text("Channel").FontSize(9).Bold();
                row.ConstantItem(80).AlignRight().Text("Gross Sales").FontSize(9).Bold();
                row.ConstantItem(70).AlignRight().Text("Referral").FontSize(9).Bold();
                row.ConstantItem(75).AlignRight().Text("Fulfillment").FontSize(9).Bold();
                row.ConstantItem(70).AlignRight().Text("Advertising").FontSize(9).Bold();
                row.ConstantItem(65).AlignRight().Text("Storage").FontSize(9).Bold();
                row.ConstantItem(60).AlignRight().Text("Other").FontSize(9).Bold();
                row.ConstantItem(65).AlignRight().Text("Returns").FontSize(9).Bold();
                row.ConstantItem(80).AlignRight().Text("Net Profit").FontSize(9).Bold();
                row.ConstantItem(55).AlignRight().Text("Margin").FontSize(9).Bold();
            });

            // The flag flips after every row, so the first channel is white and then the rows
            // alternate; with three channels that gives white, shaded, white.
            var isAlternate = false;
            foreach (var channel in _data.Channels)
            {
                var bg = isAlternate ? Color.FromHex(ReportStyles.AlternateRowBg) : Colors.White;
                column.Item().Background(bg).PaddingVertical(3).Row(row =>
                {
                    row.RelativeItem(2f).Text(channel.ChannelName).FontSize(10);
                    row.ConstantItem(80).AlignRight().Text(ReportStyles.FormatCurrency(channel.GrossSales)).FontSize(10);
                    // The six fee and return columns are always drawn in NegativeColor whatever
                    // their sign; amounts are shown exactly as the data holds them, with no
                    // negation here.
                    row.ConstantItem(70).AlignRight().Text(ReportStyles.FormatCurrency(channel.ReferralFees)).FontSize(10).FontColor(ReportStyles.NegativeColor);
                    row.ConstantItem(75).AlignRight().Text(ReportStyles.FormatCurrency(channel.FulfillmentFees)).FontSize(10).FontColor(ReportStyles.NegativeColor);
                    row.ConstantItem(70).AlignRight().Text(ReportStyles.FormatCurrency(channel.AdvertisingFees)).FontSize(10).FontColor(ReportStyles.NegativeColor);
                    row.ConstantItem(65).AlignRight().Text(ReportStyles.FormatCurrency(channel.StorageFees)).FontSize(10).FontColor(ReportStyles.NegativeColor);
                    row.ConstantItem(60).AlignRight().Text(ReportStyles.FormatCurrency(channel.OtherFees)).FontSize(10).FontColor(ReportStyles.NegativeColor);
                    row.ConstantItem(65).AlignRight().Text(ReportStyles.FormatCurrency(channel.Returns)).FontSize(10).FontColor(ReportStyles.NegativeColor);
                    row.ConstantItem(80).AlignRight().Text(ReportStyles.FormatCurrency(channel.NetProfit)).FontSize(10).Bold();
                    // F1 rounds to one decimal using the current culture, so a margin of 23.456
                    // prints as "23.5%".
                    row.ConstantItem(55).AlignRight().Text($"{channel.MarginPercent:F1}%").FontSize(10);
                });
                isAlternate = !isAlternate;
            }
        });
    }

    private void ComposeTotals(IContainer container)
    {
        // Five RelativeItem(1f) cells share the band width equally, so each takes a fifth, with a
        // small label stacked above a large value.
        container.Background(ReportStyles.HeaderBackground).Padding(10).Row(row =>
        {
            row.RelativeItem(1f).Column(col =>
            {
                col.Item().Text("TOTAL GROSS").FontSize(9).FontColor(ReportStyles.TextSecondary);
                col.Item().Text(ReportStyles.FormatCurrency(_data.TotalGross)).FontSize(14).Bold().FontColor(ReportStyles.SecondaryColor);
            });
            row.RelativeItem(1f).Column(col =>
            {
                col.Item().Text("TOTAL FEES").FontSize(9).FontColor(ReportStyles.TextSecondary);
                col.Item().Text(ReportStyles.FormatCurrency(_data.TotalFees)).FontSize(14).Bold().FontColor(ReportStyles.NegativeColor);
            });
            row.RelativeItem(1f).Column(col =>
            {
                col.Item().Text("RETURNS").FontSize(9).FontColor(ReportStyles.TextSecondary);
                col.Item().Text(ReportStyles.FormatCurrency(_data.TotalReturns)).FontSize(14).Bold();
            });
            row.RelativeItem(1f).Column(col =>
            {
                col.Item().Text("NET PROFIT").FontSize(9).FontColor(ReportStyles.TextSecondary);
                col.Item().Text(ReportStyles.FormatCurrency(_data.TotalNetProfit)).FontSize(14).Bold();
            });
            row.RelativeItem(1f).Column(col =>
            {
                col.Item().Text("MARGIN").FontSize(9).FontColor(ReportStyles.TextSecondary);
                col.Item().Text($"{_data.TotalMarginPercent:F1}%").FontSize(14).Bold().FontColor(ReportStyles.PrimaryColor);
            });
        });
    }

    /// <summary>
    /// Steps are printed in list order, and their running totals and shares of gross are shown as
    /// supplied rather than worked out from the amounts.
    /// </summary>
    private void ComposeFeeWaterfall(IContainer container)
    {
        container.Column(column =>
        {
            column.Item().Background(ReportStyles.SectionHeaderBg).Padding(6).Text("FEE WATERFALL")
                .FontSize(11).Bold().FontColor(ReportStyles.PrimaryColor);

            // All four columns have fixed widths totalling 410 points and there is no relative
            // column, so the table stays at that width and any extra page width is left empty to
            // the right.
            column.Item().PaddingTop(4).BorderBottom(1).BorderColor(ReportStyles.BorderColor).PaddingBottom(4).Row(row =>
            {
                row.ConstantItem(140).Text("Label").FontSize(9).Bold();
                row.ConstantItem(100).AlignRight().Text("Amount").FontSize(9).Bold();
                row.ConstantItem(100).AlignRight().Text("Running Total").FontSize(9).Bold();
                row.ConstantItem(70).AlignRight().Text("% of Gross").FontSize(9).Bold();
            });

            foreach (var step in _data.WaterfallSteps)
            {
                column.Item().PaddingVertical(3).Row(row =>
                {
                    row.ConstantItem(140).Text(step.Label).FontSize(10);
                    row.ConstantItem(100).AlignRight().Text(ReportStyles.FormatCurrency(step.Amount)).FontSize(10);
                    row.ConstantItem(100).AlignRight().Text(ReportStyles.FormatCurrency(step.RunningTotal)).FontSize(10).FontColor(ReportStyles.TextSecondary);
                    row.ConstantItem(70).AlignRight().Text($"{step.PercentOfGross:F1}%").FontSize(10).FontColor(ReportStyles.PrimaryColor);
                });
            }
        });
    }

    /// <summary>
    /// Each line gets a line code, a description and an amount, followed by three total rows. Those
    /// totals come from _data fields and are not summed from the listed lines.
    /// </summary>
    private void ComposeScheduleC(IContainer container)
    {
        container.Column(column =>
        {
            column.Item().Background(ReportStyles.SectionHeaderBg).Padding(6).Text("SCHEDULE C SUMMARY")
                .FontSize(11).Bold().FontColor(ReportStyles.PrimaryColor);

            foreach (var line in _data.ScheduleCLines)
            {
                column.Item().PaddingVertical(2).Row(row =>
                {
                    row.ConstantItem(80).Text(line.ScheduleCLine).FontSize(10).Bold().FontColor(ReportStyles.PrimaryColor);
                    row.RelativeItem(1f).Text(line.Description).FontSize(10);
                    row.ConstantItem(100).AlignRight().Text(ReportStyles.FormatCurrency(line.Amount)).FontSize(10);
                });
            }

            // This item has no content, so it is drawn only as a top border, which gives a divider
            // between the lines and the totals.
            column.Item().PaddingVertical(4).BorderTop(1).BorderColor(ReportStyles.BorderColor);

            column.Item().PaddingVertical(2).Row(row =>
            {
                // The empty 80-point cell stands in for the line-code column, so the total labels
                // and amounts line up under the description and amount columns above.
                row.ConstantItem(80);
                row.RelativeItem(1f).Text("Total Income").FontSize(10).FontColor(ReportStyles.TextSecondary);
                row.ConstantItem(100).AlignRight().Text(ReportStyles.FormatCurrency(_data.ScheduleCTotalIncome)).FontSize(10).FontColor(ReportStyles.SecondaryColor);
            });

            column.Item().PaddingVertical(2).Row(row =>
            {
                row.ConstantItem(80);
                row.RelativeItem(1f).Text("Total Expenses").FontSize(10).FontColor(ReportStyles.TextSecondary);
                row.ConstantItem(100).AlignRight().Text(ReportStyles.FormatCurrency(_data.ScheduleCTotalExpenses)).FontSize(10).FontColor(ReportStyles.NegativeColor);
            });

            // A second divider separates income and expenses from the net figure below it.
            column.Item().PaddingVertical(2).BorderTop(1).BorderColor(ReportStyles.BorderColor);

            column.Item().PaddingVertical(4).Row(row =>
            {
                row.ConstantItem(80);
                // Net Business Income is set bold at 12 points, larger than the 10-point rows
                // above, so the final figure stands out.
                row.RelativeItem(1f).Text("Net Business Income").FontSize(12).Bold();
                row.ConstantItem(100).AlignRight().Text(ReportStyles.FormatCurrency(_data.ScheduleCNetBusinessIncome)).FontSize(12).Bold();
            });
        });
    }
}
