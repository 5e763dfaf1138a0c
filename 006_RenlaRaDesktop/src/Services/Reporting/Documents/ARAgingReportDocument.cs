/*
 * Renders an accounts-receivable aging report as a landscape QuestPDF page body: a table of
 * customers with balances split into age buckets, followed by two summary boxes. ComposeContent
 * stacks the table and the summary in one column. Customer rows are ordered by total, largest
 * first, with alternating shading. The totals row and the summary both read the precomputed Totals
 * on the data object rather than summing the rows.
 */
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using QuestPDF.Helpers;

namespace RenlaRa.Desktop.Services.Reporting.Documents;

public class ARAgingReportDocument : BaseReportDocument
{
    /// <summary>
    /// Sole source for the title, the subtitle, the table rows, the totals row and the summary
    /// figures.
    /// </summary>
    private readonly ARAgingReportData _data;

    public override string Title => _data.Title;
    public override string Subtitle => $"As of {ReportStyles.FormatDate(_data.AsOfDate)}";
    /// <summary>
    /// Landscape gives room for the seven columns: the six fixed ones take 5 × 80 + 90 = 490
    /// points, and the customer name gets whatever width is left.
    /// </summary>
    public override PageOrientation DefaultOrientation => PageOrientation.Landscape;

    public ARAgingReportDocument(ARAgingReportData data, string? companyName = null)
        : base(companyName)
    {
        _data = data;
    }

    protected override void ComposeContent(IContainer container)
    {
        container.Column(column =>
        {
            // Puts a 12-point gap between the table and the summary boxes.
            column.Spacing(12);

            // Aging table
            column.Item().Element(ComposeAgingTable);

            // Summary
            column.Item().Element(ComposeSummary);
        });
    }

    private void ComposeAgingTable(IContainer container)
    {
        container.Table(table =>
        {
            // Define columns
            table.ColumnsDefinition(columns =>
            {
                // QuestPDF fills cells left to right, so this column order must match both the
                // header cell order and the seven cells added per customer.
                columns.RelativeColumn(2);    // Customer
                columns.ConstantColumn(80);   // Current
                columns.ConstantColumn(80);   // 1-30
                columns.ConstantColumn(80);   // 31-60
                columns.ConstantColumn(80);   // 61-90
                columns.ConstantColumn(80);   // 90+
                columns.ConstantColumn(90);   // Total
            });

            // Header
            table.Header(header =>
            {
                // Cells placed in Header repeat at the top of each page when the table breaks
                // across pages.
                header.Cell().Background(ReportStyles.SectionHeaderBg)
                    .Padding(6)
                    .Text("Customer")
                    .Bold()
                    .FontSize(9)
                    .FontColor(ReportStyles.TextSecondary);

                header.Cell().Background(ReportStyles.SectionHeaderBg)
                    .Padding(6)
                    .AlignRight()
                    .Text("Current")
                    .Bold()
                    .FontSize(9)
                    .FontColor(ReportStyles.TextSecondary);

                header.Cell().Background(ReportStyles.SectionHeaderBg)
                    .Padding(6)
                    .AlignRight()
                    .Text("1-30")
                    .Bold()
                    .FontSize(9)
                    .FontColor(ReportStyles.TextSecondary);

                header.Cell().Background(ReportStyles.SectionHeaderBg)
                    .Padding(6)
                    .AlignRight()
                    .Text("31-60")
                    .Bold()
                    .FontSize(9)
                    .FontColor(ReportStyles.TextSecondary);

                header.Cell().Background(ReportStyles.SectionHeaderBg)
                    .Padding(6)
                    .AlignRight()
                    .Text("61-90")
                    .Bold()
                    .FontSize(9)
                    .FontColor(ReportStyles.TextSecondary);

                // The oldest bucket's heading is drawn in the negative colour to set it apart from
                // the other headings.
                header.Cell().Background(ReportStyles.SectionHeaderBg)
                    .Padding(6)
                    .AlignRight()
                    .Text("90+")
                    .Bold()
                    .FontSize(9)
                    .FontColor(ReportStyles.NegativeColor);

                header.Cell().Background(ReportStyles.SectionHeaderBg)
                    .Padding(6)
                    .AlignRight()
                    .Text("Total")
                    .Bold()
                    .FontSize(9)
                    .FontColor(ReportStyles.TextSecondary);
            });

            // Customer rows (sorted by total descending)
            var isAlternate = false;
            // LINQ's ordering is stable, so customers with equal totals keep their input order.
            // With no customers, only the header and the totals row are drawn.
            foreach (var customer in _data.Customers.OrderByDescending(c => c.Total))
            {
                // The first row is transparent and every second row is shaded, because the flag
                // flips at the end of each iteration.
                var rowBg = isAlternate ? Color.FromHex(ReportStyles.AlternateRowBg) : Colors.Transparent;

                // Each pass adds exactly seven cells, which form one table row; adding or dropping
                // a cell would shift every later cell into the wrong column.
                table.Cell().Background(rowBg)
                    .Padding(6)
                    .Text(customer.CustomerName)
                    .FontSize(10);

                // Bucket cells go through FormatAmount, so a zero balance shows as a dash instead
                // of a currency zero.
                table.Cell().Background(rowBg)
                    .Padding(6)
                    .AlignRight()
                    .Text(FormatAmount(customer.Current))
                    .FontSize(10);

                table.Cell().Background(rowBg)
                    .Padding(6)
                    .AlignRight()
                    .Text(FormatAmount(customer.Days1To30))
                    .FontSize(10);

                table.Cell().Background(rowBg)
                    .Padding(6)
                    .AlignRight()
                    .Text(FormatAmount(customer.Days31To60))
                    .FontSize(10);

                table.Cell().Background(rowBg)
                    .Padding(6)
                    .AlignRight()
                    .Text(FormatAmount(customer.Days61To90))
                    .FontSize(10);

                table.Cell().Background(rowBg)
                    .Padding(6)
                    .AlignRight()
                    .Text(text =>
                    {
                        // Only a strictly positive over-90 amount is red. A zero shows a dash, and
                        // a negative amount shows in the primary text colour.
                        var isOverdue = customer.Over90Days > 0;
                        text.Span(FormatAmount(customer.Over90Days))
                            .FontSize(10)
                            .FontColor(isOverdue ? ReportStyles.NegativeColor : ReportStyles.TextPrimary);
                    });

                // The row total bypasses FormatAmount, so a zero total prints as a currency value
                // rather than a dash.
                table.Cell().Background(rowBg)
                    .Padding(6)
                    .AlignRight()
                    .Text(ReportStyles.FormatCurrency(customer.Total, showSymbol: true))
                    .Bold()
                    .FontSize(10);

                isAlternate = !isAlternate;
            }

            // Totals row
            table.Cell().Background(ReportStyles.HeaderBackground)
                .Padding(6)
                .Text("TOTAL")
                .Bold()
                .FontSize(10);

            // The totals are taken from _data.Totals, not summed from the rows shown. They use
            // FormatCurrency directly, so zero totals print as amounts.
            table.Cell().Background(ReportStyles.HeaderBackground)
                .Padding(6)
                .AlignRight()
                .Text(ReportStyles.FormatCurrency(_data.Totals.Current, showSymbol: true))
                .Bold()
                .FontSize(10);

            table.Cell().Background(ReportStyles.HeaderBackground)
                .Padding(6)
                .AlignRight()
                .Text(ReportStyles.FormatCurrency(_data.Totals.Days1To30, showSymbol: true))
                .Bold()
                .FontSize(10);

            table.Cell().Background(ReportStyles.HeaderBackground)
                .Padding(6)
                .AlignRight()
                .Text(ReportStyles.FormatCurrency(_data.Totals.Days31To60, showSymbol: true))
                .Bold()
                .FontSize(10);

            table.Cell().Background(ReportStyles.HeaderBackground)
                .Padding(6)
                .AlignRight()
                .Text(ReportStyles.FormatCurrency(_data.Totals.Days61To90, showSymbol: true))
                .Bold()
                .FontSize(10);

            // Unlike the row cells, the over-90 total is red whatever its value, including zero.
            table.Cell().Background(ReportStyles.HeaderBackground)
                .Padding(6)
                .AlignRight()
                .Text(ReportStyles.FormatCurrency(_data.Totals.Over90Days, showSymbol: true))
                .Bold()
                .FontSize(10)
                .FontColor(ReportStyles.NegativeColor);

            table.Cell().Background(ReportStyles.HeaderBackground)
                .Padding(6)
                .AlignRight()
                .Text(ReportStyles.FormatCurrency(_data.Totals.Total, showSymbol: true))
                .Bold()
                .FontSize(10);
        });
    }

    private void ComposeSummary(IContainer container)
    {
        // Overdue is every bucket except Current. For example, Current 1000, 1-30 300, 31-60 200,
        // 61-90 0 and 90+ 500 gives an overdue amount of 1000.
        var overdueAmount = _data.Totals.Days1To30 + _data.Totals.Days31To60 +
                           _data.Totals.Days61To90 + _data.Totals.Over90Days;
        // The division runs only for a positive total. A zero total would otherwise throw a
        // DivideByZeroException on decimal, and a zero or negative total shows 0%. With the
        // example numbers and a total of 2000, the result is 1000 / 2000 × 100 = 50.
        var overduePercent = _data.Totals.Total > 0
            ? (overdueAmount / _data.Totals.Total) * 100
            : 0;

        container.Row(row =>
        {
            // Total Outstanding
            row.RelativeItem().Background(ReportStyles.PrimaryColor)
                .Padding(12)
                .Column(col =>
                {
                    // An alpha of 200 out of 255 draws the label in slightly faded white beneath
                    // the bold figure.
                    col.Item().Text("Total Outstanding")
                        .FontSize(9)
                        .FontColor(Colors.White.WithAlpha(200));
                    col.Item().Text(ReportStyles.FormatCurrency(_data.Totals.Total, showSymbol: true))
                        .Bold()
                        .FontSize(18)
                        .FontColor(Colors.White);
                });

            // A fixed 12-point gap between the two boxes, matching the column spacing above. The
            // overdue box that follows turns red when the overdue amount is positive; otherwise it
            // uses the secondary colour.
            row.ConstantItem(12); // Spacer

            // Overdue
            row.RelativeItem().Background(overdueAmount > 0 ? ReportStyles.NegativeColor : ReportStyles.SecondaryColor)
                .Padding(12)
                .Column(col =>
                {
                    col.Item().Text("Total Overdue")
                        .FontSize(9)
                        .FontColor(Colors.White.WithAlpha(200));
                    // F0 prints the percentage with no decimals, so 33.33 shows as 33 and the
                    // example above shows 50%.
                    col.Item().Text($"{ReportStyles.FormatCurrency(overdueAmount, showSymbol: true)} ({overduePercent:F0}%)")
                        .Bold()
                        .FontSize(18)
                        .FontColor(Colors.White);
                });
        });
    }

    private static string FormatAmount(decimal amount)
    {
        // A zero amount becomes an em dash, so empty buckets read as blank. Any other value,
        // negative included, is formatted with the currency symbol.
        return amount == 0 ? "—" : ReportStyles.FormatCurrency(amount, showSymbol: true);
    }
}
