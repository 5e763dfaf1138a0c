/*
 * Lays out a spending-trends PDF report with QuestPDF, overriding the base report document's
 * title, date-range subtitle, portrait orientation and body content. The body stacks two sections
 * 12 points apart: a pair of summary cards and a month-by-month table. Every figure is read from
 * the data object given to the constructor. The only logic beyond layout is alternate-row shading
 * and coloring each month's change by its sign.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services.Reporting.Documents;

/// <summary>
/// Spending Trends report document layout.
/// </summary>
public class SpendingTrendsReportDocument : BaseReportDocument
{
    private readonly SpendingTrendsReportData _data;

    public override string Title => _data.Title;
    /// <summary>
    /// Each date is written as abbreviated month, day and four-digit year, and the two are joined
    /// by a dash.
    /// </summary>
    public override string Subtitle => $"{_data.StartDate:MMM d, yyyy} - {_data.EndDate:MMM d, yyyy}";
    public override PageOrientation DefaultOrientation => PageOrientation.Portrait;

    public SpendingTrendsReportDocument(SpendingTrendsReportData data, string? companyName = null) : base(companyName)
    {
        _data = data;
    }

    protected override void ComposeContent(IContainer container)
    {
        container.Column(column =>
        {
            column.Spacing(12);
            column.Item().Element(ComposeSummary);
            column.Item().Element(ComposeMonthlyTable);
        });
    }

    private void ComposeSummary(IContainer container)
    {
        container.Row(row =>
        {
            row.RelativeItem().Background(ReportStyles.SectionHeaderBg).Padding(10).Column(col =>
            {
                col.Item().Text("Total Spending").FontSize(9).FontColor(ReportStyles.TextSecondary);
                // Total spending is always drawn in the negative color, whatever its sign.
                col.Item().PaddingTop(4).Text(ReportStyles.FormatCurrency(_data.TotalSpending, showSign: true))
                    .FontSize(14).Bold().FontColor(ReportStyles.NegativeColor);
            });

            // Both cards are relative items, so they split the remaining width equally around this
            // fixed 12-point gap.
            row.ConstantItem(12);

            row.RelativeItem().Background(ReportStyles.SectionHeaderBg).Padding(10).Column(col =>
            {
                col.Item().Text("Monthly Average").FontSize(9).FontColor(ReportStyles.TextSecondary);
                col.Item().PaddingTop(4).Text(ReportStyles.FormatCurrency(_data.MonthlyAverage, showSign: true))
                    .FontSize(14).Bold().FontColor(ReportStyles.TextPrimary);
            });
        });
    }

    private void ComposeMonthlyTable(IContainer container)
    {
        container.Column(column =>
        {
            // Section header
            column.Item().Background(ReportStyles.SectionHeaderBg).Padding(8).Row(r =>
            {
                r.RelativeItem().Text("MONTHLY SPENDING").FontSize(11).Bold().FontColor(ReportStyles.PrimaryColor);
            });

            column.Item().BorderBottom(1).BorderColor(ReportStyles.BorderColor).Padding(8).Row(row =>
            {
                row.RelativeItem().Text("Month").FontSize(10).Bold();
                // The 120 and 80 widths are repeated in the data rows and the total row, so all
                // three must change together to keep the columns aligned.
                row.ConstantItem(120).AlignRight().Text("Total").FontSize(10).Bold();
                row.ConstantItem(80).AlignRight().Text("Change").FontSize(10).Bold();
            });

            // The flag flips after each month, so the first row is transparent, the second shaded,
            // the third transparent, and so on.
            var isAlternate = false;
            foreach (var month in _data.MonthlyRows)
            {
                var background = isAlternate ? Color.FromHex(ReportStyles.AlternateRowBg) : Colors.Transparent;

                column.Item().Background(background).Padding(8).Row(row =>
                {
                    row.RelativeItem().Text(month.MonthLabel).FontSize(10);
                    row.ConstantItem(120).AlignRight().Text(ReportStyles.FormatCurrency(month.TotalAmount, true)).FontSize(10);
                    row.ConstantItem(80).AlignRight().Text(text =>
                    {
                        // A change of zero or less uses the secondary color, and any rise uses the
                        // negative color; for example, -4 and 0 get the secondary color and 2.5
                        // gets the negative color.
                        var color = month.ChangePercent <= 0 ? ReportStyles.SecondaryColor : ReportStyles.NegativeColor;
                        text.Span(ReportStyles.FormatPercent(month.ChangePercent, true)).FontSize(9).FontColor(color);
                    });
                });

                isAlternate = !isAlternate;
            }

            // Total row
            column.Item().BorderTop(1).BorderColor(ReportStyles.BorderColor).PaddingTop(4).Background(ReportStyles.HeaderBackground)
                .Padding(8).Row(row =>
                {
                    row.RelativeItem().Text("Total").FontSize(10).Bold();
                    row.ConstantItem(120).AlignRight().Text(ReportStyles.FormatCurrency(_data.TotalSpending, true)).FontSize(10).Bold().FontColor(ReportStyles.NegativeColor);
                    // This empty 80-point cell keeps the Total amount aligned with the column
                    // above, since there is no change figure for the whole period.
                    row.ConstantItem(80);
                });
        });
    }
}
