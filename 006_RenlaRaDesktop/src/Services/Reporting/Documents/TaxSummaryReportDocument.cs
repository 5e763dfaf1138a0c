/*
 * Builds a tax-year summary PDF with QuestPDF from the TaxSummaryReportData given at construction.
 * ComposeContent stacks these blocks in one column with 12-point spacing: a centred year heading,
 * a band of four headline figures, an optional deductible-expense table, an optional other-expense
 * table, and a closing net-profit band. Each private Compose method fills the container it is
 * handed and reads only the stored data. Every amount is formatted through
 * ReportStyles.FormatCurrency. Totals and net profit are printed as the data supplies them;
 * nothing is summed or recomputed here, so subtotals match their rows only if the data keeps them
 * consistent.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services.Reporting.Documents;

public class TaxSummaryReportDocument : BaseReportDocument
{
    private readonly TaxSummaryReportData _data;

    public override string Title => _data.Title;
    /// <summary>
    /// The same "Tax Year" text is also printed as the first line of the body by ComposeContent.
    /// </summary>
    public override string Subtitle => $"Tax Year {_data.TaxYear}";
    public override PageOrientation DefaultOrientation => PageOrientation.Portrait;

    /// <summary>
    /// The data must be non-null, because Title and every Compose method read it directly.
    /// companyName is passed unchanged to the base constructor.
    /// </summary>
    public TaxSummaryReportDocument(TaxSummaryReportData data, string? companyName = null)
        : base(companyName) => _data = data;

    protected override void ComposeContent(IContainer container)
    {
        container.Column(column =>
        {
            // A table section is left out when its category list is empty. The summary band and
            // the net-profit band are always drawn, so a year with no categories still shows the
            // data's totals.
            column.Spacing(12);

            // Year subtitle
            column.Item().AlignCenter().Text($"Tax Year {_data.TaxYear}")
                .FontSize(14).Bold().FontColor(ReportStyles.PrimaryColor);

            // Summary row
            column.Item().Element(ComposeSummaryCards);

            // Deductible Expenses section
            if (_data.DeductibleCategories.Count > 0)
                column.Item().Element(ComposeDeductibleSection);

            // Other Expenses section
            if (_data.OtherCategories.Count > 0)
                column.Item().Element(ComposeOtherExpensesSection);

            // Grand total
            column.Item().Element(ComposeGrandTotal);
        });
    }

    private void ComposeSummaryCards(IContainer container)
    {
        // Four RelativeItem cells with the default weight share the row width equally.
        container.Background(ReportStyles.HeaderBackground).Padding(10).Row(row =>
        {
            // Total Income
            row.RelativeItem().Column(col =>
            {
                col.Item().Text("Total Income").FontSize(9).FontColor(ReportStyles.TextSecondary);
                col.Item().Text(ReportStyles.FormatCurrency(_data.TotalIncome, true))
                    .FontSize(12).Bold().FontColor(ReportStyles.SecondaryColor);
            });

            // Deductible Expenses
            row.RelativeItem().Column(col =>
            {
                col.Item().Text("Deductible Expenses").FontSize(9).FontColor(ReportStyles.TextSecondary);
                col.Item().Text(ReportStyles.FormatCurrency(_data.TotalDeductibleExpenses, true))
                    .FontSize(12).Bold().FontColor(ReportStyles.NegativeColor);
            });

            // Other Expenses
            row.RelativeItem().Column(col =>
            {
                col.Item().Text("Other Expenses").FontSize(9).FontColor(ReportStyles.TextSecondary);
                col.Item().Text(ReportStyles.FormatCurrency(_data.TotalOtherExpenses, true))
                    .FontSize(12).Bold().FontColor(ReportStyles.TextPrimary);
            });

            // Net Profit
            row.RelativeItem().Column(col =>
            {
                col.Item().Text("Est. Net Profit").FontSize(9).FontColor(ReportStyles.TextSecondary);
                // Zero or a positive profit uses SecondaryColor and a negative one uses
                // NegativeColor. For example, -250 is drawn in NegativeColor and 0 in
                // SecondaryColor.
                var color = _data.EstimatedNetProfit >= 0 ? ReportStyles.SecondaryColor : ReportStyles.NegativeColor;
                col.Item().Text(ReportStyles.FormatCurrency(_data.EstimatedNetProfit, true))
                    .FontSize(12).Bold().FontColor(color);
            });
        });
    }

    private void ComposeDeductibleSection(IContainer container)
    {
        container.Column(column =>
        {
            column.Item().Background(ReportStyles.SectionHeaderBg).Padding(8).Row(row =>
            {
                row.RelativeItem().Text("DEDUCTIBLE EXPENSES")
                    .FontSize(11).Bold().FontColor(ReportStyles.PrimaryColor);
            });

            column.Item().BorderBottom(1).BorderColor(ReportStyles.BorderColor)
                .PaddingVertical(4).Row(row =>
                {
                    // Header widths are weights 2 and 3 plus fixed 60- and 100-point cells. The
                    // data rows below repeat the same widths so their columns line up under these
                    // headings.
                    row.RelativeItem(2).Text("Category").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                    row.RelativeItem(3).Text("Schedule C Line").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                    row.ConstantItem(60).AlignRight().Text("Deduct %").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                    row.ConstantItem(100).AlignRight().Text("Amount").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                });

            // alt flips after every row, so rows alternate between transparent and AlternateRowBg,
            // starting transparent on the first row.
            bool alt = false;
            foreach (var category in _data.DeductibleCategories)
            {
                var bgColor = alt ? Color.FromHex(ReportStyles.AlternateRowBg) : Colors.Transparent;
                // Values below 100 are printed with the general format, so 50 gives "50%" and 12.5
                // gives "12.5%". Any value of 100 or above is printed as "100%".
                string pctDisplay = category.DeductiblePercent < 100 ? $"{category.DeductiblePercent:G}%" : "100%";

                column.Item().Background(bgColor).PaddingVertical(3).PaddingHorizontal(4).Row(row =>
                {
                    row.RelativeItem(2).Text(category.CategoryName).FontSize(10);
                    // A null ScheduleCLine produces an empty cell rather than being passed on as
                    // null.
                    row.RelativeItem(3).Text(category.ScheduleCLine ?? "").FontSize(9).FontColor(ReportStyles.TextSecondary);
                    // Partial deductions (below 100) are coloured with NegativeColor so they stand
                    // out from fully deductible rows.
                    row.ConstantItem(60).AlignRight().Text(pctDisplay).FontSize(9)
                        .FontColor(category.DeductiblePercent < 100 ? ReportStyles.NegativeColor : ReportStyles.TextSecondary);
                    row.ConstantItem(100).AlignRight().Text(ReportStyles.FormatCurrency(category.Amount, true)).FontSize(10);
                });
                alt = !alt;
            }

            // Subtotal row
            column.Item().BorderTop(2).BorderColor(ReportStyles.PrimaryColor)
                .PaddingTop(6).Background(ReportStyles.HeaderBackground).Padding(6).Row(row =>
                {
                    // Weight 5 is the only relative item in this row, so it takes all the width
                    // left of the fixed 100-point amount cell, which keeps the subtotal under the
                    // Amount column.
                    row.RelativeItem(5).Text("Total Deductible Expenses").FontSize(10).Bold();
                    row.ConstantItem(100).AlignRight().Text(ReportStyles.FormatCurrency(_data.TotalDeductibleExpenses, true))
                        .FontSize(10).Bold();
                });
        });
    }

    private void ComposeOtherExpensesSection(IContainer container)
    {
        container.Column(column =>
        {
            column.Item().Background(ReportStyles.SectionHeaderBg).Padding(8).Row(row =>
            {
                row.RelativeItem().Text("OTHER BUSINESS EXPENSES")
                    .FontSize(11).Bold().FontColor(ReportStyles.PrimaryColor);
            });

            column.Item().BorderBottom(1).BorderColor(ReportStyles.BorderColor)
                .PaddingVertical(4).Row(row =>
                {
                    row.RelativeItem(2).Text("Category").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                    row.ConstantItem(100).AlignRight().Text("Amount").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                });

            // Rows use the same alternating banding as the deductible table, restarting at
            // transparent for this section.
            bool alt = false;
            foreach (var category in _data.OtherCategories)
            {
                var bgColor = alt ? Color.FromHex(ReportStyles.AlternateRowBg) : Colors.Transparent;
                column.Item().Background(bgColor).PaddingVertical(3).PaddingHorizontal(4).Row(row =>
                {
                    row.RelativeItem(2).Text(category.CategoryName).FontSize(10);
                    row.ConstantItem(100).AlignRight().Text(ReportStyles.FormatCurrency(category.Amount, true)).FontSize(10);
                });
                alt = !alt;
            }

            // Subtotal row
            column.Item().BorderTop(1).BorderColor(ReportStyles.BorderColor)
                .PaddingTop(4).Row(row =>
                {
                    // The relative label fills the space left of the fixed 100-point cell,
                    // aligning the subtotal with the Amount column above.
                    row.RelativeItem(2).Text("Total Other Expenses").FontSize(10).Bold();
                    row.ConstantItem(100).AlignRight().Text(ReportStyles.FormatCurrency(_data.TotalOtherExpenses, true))
                        .FontSize(10).Bold();
                });
        });
    }

    private void ComposeGrandTotal(IContainer container)
    {
        // The net figure is drawn on a PrimaryColor background, so all of its text is set in
        // white.
        container.Background(ReportStyles.PrimaryColor).Padding(12).Column(column =>
        {
            column.Item().Row(row =>
            {
                row.RelativeItem().Text("Estimated Net Profit").FontSize(12).Bold().FontColor(Colors.White);
                // The amount sits in a fixed 120-point cell, wider than the 100-point table amount
                // cells, with the label taking the remaining width.
                row.ConstantItem(120).AlignRight().Text(text =>
                {
                    var netText = ReportStyles.FormatCurrency(_data.EstimatedNetProfit, true);
                    text.Span(netText).FontSize(14).Bold().FontColor(Colors.White);
                });
            });

            column.Item().PaddingTop(4).Text(text =>
            {
                // White at alpha 200 renders the note slightly translucent against the band,
                // setting it apart from the bold figure above.
                text.Span("Income minus all business expenses. See Schedule C report for IRS line-by-line detail.")
                    .FontSize(9).FontColor(Colors.White.WithAlpha(200));
            });
        });
    }
}
