/*
 * Renders a budget-versus-actual report as a landscape QuestPDF document: a per-category table
 * followed by a row of three summary tiles. ComposeContent stacks the table and the summary in one
 * column with 12 points between them. Both parts read only the data object passed to the
 * constructor. Rows are sorted by budget, largest first, with alternating backgrounds. The totals
 * row and the tiles use the data's own total fields rather than summing the rows here.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services.Reporting.Documents;

public class BudgetVsActualReportDocument : BaseReportDocument
{
    private readonly BudgetVsActualReportData _data;

    public override string Title => _data.Title;
    public override string Subtitle => ReportStyles.FormatPeriodOrDateRange(_data.PeriodLabel, _data.StartDate, _data.EndDate);

    /// <summary>
    /// Overrides the base default so the six-column table gets a wide page.
    /// </summary>
    public override PageOrientation DefaultOrientation => PageOrientation.Landscape;

    /// <summary>
    /// data must not be null, because it is stored as is and dereferenced by Title, Subtitle and
    /// both compose methods.
    /// </summary>
    public BudgetVsActualReportDocument(BudgetVsActualReportData data, string? companyName = null)
        : base(companyName)
    {
        _data = data;
    }

    protected override void ComposeContent(IContainer container)
    {
        container.Column(column =>
        {
            column.Spacing(12);

            column.Item().Element(ComposeBudgetTable);
            column.Item().Element(ComposeSummary);
        });
    }

    private void ComposeBudgetTable(IContainer container)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                // The constant columns take 360 points (100 × 3 + 60). Category gets two thirds
                // and Progress one third of the width that remains.
                columns.RelativeColumn(2);     // Category
                columns.ConstantColumn(100);   // Budget
                columns.ConstantColumn(100);   // Actual
                columns.ConstantColumn(100);   // Variance
                columns.RelativeColumn(1);     // Progress
                columns.ConstantColumn(60);    // Status
            });

            // QuestPDF repeats header cells at the top of each page the table spans.
            table.Header(header =>
            {
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(6)
                    .Text("Category").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(6).AlignRight()
                    .Text("Budget").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(6).AlignRight()
                    .Text("Actual").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(6).AlignRight()
                    .Text("Variance").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(6)
                    .Text("Progress").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(6).AlignCenter()
                    .Text("Status").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
            });

            // Flipped at the end of each row, so the first row is transparent and every second row
            // is shaded.
            var alternateRow = false;
            foreach (var category in _data.Categories.OrderByDescending(c => c.Budgeted))
            {
                var bgColor = alternateRow ? Color.FromHex(ReportStyles.AlternateRowBg) : Colors.Transparent;
                // A zero or negative budget yields 0% instead of dividing by zero, which would
                // throw for decimal. For example, Actual 450 over Budgeted 500 gives 90%.
                var spentPercent = category.Budgeted > 0
                    ? (category.Actual / category.Budgeted) * 100
                    : 0m;
                // Strictly greater, so spending exactly the budget is not over. A zero budget with
                // any positive spend is over, even though spentPercent is 0.
                var isOverBudget = category.Actual > category.Budgeted;

                var barColor = isOverBudget
                    ? Color.FromHex(ReportStyles.NegativeColor)
                    : Color.FromHex(ReportStyles.SecondaryColor);

                table.Cell().Background(bgColor).Padding(6)
                    .Text(category.Category).FontSize(10);

                table.Cell().Background(bgColor).Padding(6).AlignRight()
                    .Text(ReportStyles.FormatCurrency(category.Budgeted)).FontSize(10);

                table.Cell().Background(bgColor).Padding(6).AlignRight()
                    .Text(ReportStyles.FormatCurrency(category.Actual)).FontSize(10);

                table.Cell().Background(bgColor).Padding(6).AlignRight().Text(text =>
                {
                    // Variance comes from the data rather than Budgeted minus Actual. Zero or
                    // positive is shown green with a "+" prefix, and negative values get no added
                    // prefix.
                    var varColor = category.Variance >= 0 ? ReportStyles.SecondaryColor : ReportStyles.NegativeColor;
                    var sign = category.Variance >= 0 ? "+" : "";
                    text.Span(sign + ReportStyles.FormatCurrency(category.Variance)).FontSize(10).FontColor(varColor);
                });

                table.Cell().Background(bgColor).Padding(6).PaddingVertical(10).Row(row =>
                {
                    // The bar width in points equals the percentage, truncated and capped at 100.
                    // For example, 87.9% draws 87 points and 130% draws 100. The relative item
                    // fills the rest of the cell in the border colour.
                    var filled = Math.Min(100, (int)spentPercent);
                    row.ConstantItem(filled).Height(8).Background(barColor);
                    row.RelativeItem().Height(8).Background(ReportStyles.BorderColor);
                });

                table.Cell().Background(bgColor).Padding(6).AlignCenter().Text(text =>
                {
                    // Over is tested first, so Warning covers 90% up to and including exactly
                    // 100%. For example, 450 of 500 shows Warning, and 500 of 500 also shows
                    // Warning.
                    if (isOverBudget)
                        text.Span("Over").FontSize(9).Bold().FontColor(ReportStyles.NegativeColor);
                    else if (spentPercent >= 90)
                        text.Span("Warning").FontSize(9).FontColor("#f57c00");
                    else
                        text.Span("On Track").FontSize(9).FontColor(ReportStyles.SecondaryColor);
                });

                alternateRow = !alternateRow;
            }

            // Totals
            var totalVariance = _data.TotalVariance;
            // The totals row uses the data's precomputed totals, so it matches the rows only if
            // the data's totals agree with its categories.
            var totalVarianceColor = totalVariance >= 0 ? ReportStyles.SecondaryColor : ReportStyles.NegativeColor;
            var totalSign = totalVariance >= 0 ? "+" : "";
            // Uses the same zero-budget guard as the rows. Unlike the bars, F0 below rounds rather
            // than truncates, so 87.6 prints as 88%.
            var totalSpentPercent = _data.TotalBudgeted > 0
                ? (_data.TotalActual / _data.TotalBudgeted) * 100
                : 0m;

            table.Cell().Background(ReportStyles.HeaderBackground).Padding(6)
                .Text("TOTAL").FontSize(10).Bold();

            table.Cell().Background(ReportStyles.HeaderBackground).Padding(6).AlignRight()
                .Text(ReportStyles.FormatCurrency(_data.TotalBudgeted)).FontSize(10).Bold();

            table.Cell().Background(ReportStyles.HeaderBackground).Padding(6).AlignRight()
                .Text(ReportStyles.FormatCurrency(_data.TotalActual)).FontSize(10).Bold();

            table.Cell().Background(ReportStyles.HeaderBackground).Padding(6).AlignRight().Text(text =>
            {
                text.Span(totalSign + ReportStyles.FormatCurrency(totalVariance)).FontSize(10).Bold().FontColor(totalVarianceColor);
            });

            table.Cell().Background(ReportStyles.HeaderBackground).Padding(6)
                .Text($"{totalSpentPercent:F0}%").FontSize(9).FontColor(ReportStyles.TextSecondary);

            // Empty cell that fills the Status column, so the totals row has all six cells.
            table.Cell().Background(ReportStyles.HeaderBackground);
        });
    }

    private void ComposeSummary(IContainer container)
    {
        // Uses the same strict rule as the row status, so a category that spends exactly its
        // budget is not counted.
        var categoriesOverBudget = _data.Categories.Count(c => c.Actual > c.Budgeted);
        // Turns the Total Spent tile to the negative colour when overall spending exceeds the
        // overall budget.
        var isOverall = _data.TotalActual > _data.TotalBudgeted;

        container.Row(row =>
        {
            row.RelativeItem()
                .Background(ReportStyles.PrimaryColor)
                .Padding(12)
                .Column(col =>
                {
                    // WithAlpha(200) makes the label white slightly translucent against the
                    // coloured tile.
                    col.Item().Text("Total Budget").FontSize(9).FontColor(Colors.White.WithAlpha(200));
                    col.Item().Text(ReportStyles.FormatCurrency(_data.TotalBudgeted)).FontSize(18).Bold().FontColor(Colors.White);
                });

            // A fixed 12-point gap separates the three equal-width tiles.
            row.ConstantItem(12);

            row.RelativeItem()
                .Background(isOverall ? ReportStyles.NegativeColor : ReportStyles.SecondaryColor)
                .Padding(12)
                .Column(col =>
                {
                    col.Item().Text("Total Spent").FontSize(9).FontColor(Colors.White.WithAlpha(200));
                    col.Item().Text(ReportStyles.FormatCurrency(_data.TotalActual)).FontSize(18).Bold().FontColor(Colors.White);
                });

            row.ConstantItem(12);

            row.RelativeItem()
                .Background(ReportStyles.AlternateRowBg)
                .Padding(12)
                .Column(col =>
                {
                    col.Item().Text("Categories Over Budget").FontSize(9).FontColor(ReportStyles.TextSecondary);
                    // With no categories this reads "0 of 0" in the positive colour.
                    col.Item().Text($"{categoriesOverBudget} of {_data.Categories.Count}").FontSize(14).Bold()
                        .FontColor(categoriesOverBudget > 0 ? ReportStyles.NegativeColor : ReportStyles.SecondaryColor);
                });
        });
    }
}
