/*
 * Lays out a spending-by-category PDF report with QuestPDF from one prepared
 * SpendingByCategoryReportData object. The base report class supplies the page frame and calls
 * ComposeContent, which picks one of three tables by the data's view mode and always places a
 * total band beneath it. The detail and transactions tables walk the same category groups and
 * subcategories, sorted by amount, while the plain category table draws a proportional bar per
 * category. Every method only reads the data field, so the document can be composed more than
 * once.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services.Reporting.Documents;

/// <summary>
/// Spending by Category report document for PDF export.
/// </summary>
public class SpendingByCategoryReportDocument : BaseReportDocument
{
    /// <summary>
    /// Set once in the constructor and only read afterwards; every header property and compose
    /// method draws from this single snapshot.
    /// </summary>
    private readonly SpendingByCategoryReportData _data;

    public override string Title => _data.Title;
    /// <summary>
    /// The subtitle comes entirely from ReportStyles.FormatPeriodOrDateRange, which receives the
    /// period label together with both dates.
    /// </summary>
    public override string Subtitle => ReportStyles.FormatPeriodOrDateRange(_data.PeriodLabel, _data.StartDate, _data.EndDate);
    public override PageOrientation DefaultOrientation => PageOrientation.Portrait;

    /// <summary>
    /// The data is stored without a null check, so a null argument only fails later, when Title or
    /// a compose method reads it.
    /// </summary>
    public SpendingByCategoryReportDocument(SpendingByCategoryReportData data, string? companyName = null)
        : base(companyName)
    {
        _data = data;
    }

    /// <summary>
    /// Any view mode other than Detail or Transactions falls through to the plain category table,
    /// so that table is the default.
    /// </summary>
    protected override void ComposeContent(IContainer container)
    {
        container.Column(column =>
        {
            // Sets the 12-point gap between the chosen table and the total band.
            column.Spacing(12);

            // Category breakdown table based on view mode
            if (_data.ViewMode == SpendingReportPrintViewMode.Detail)
            {
                column.Item().Element(ComposeDetailTable);
            }
            else if (_data.ViewMode == SpendingReportPrintViewMode.Transactions)
            {
                column.Item().Element(ComposeTransactionsTable);
            }
            else
            {
                column.Item().Element(ComposeCategoryTable);
            }

            column.Item().Element(ComposeTotal);
        });
    }

    /// <summary>
    /// Builds a grouped table with four cells per row: one shaded row per category, then an
    /// indented row for each of its subcategories.
    /// </summary>
    private void ComposeDetailTable(IContainer container)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                // The category column takes whatever width remains after the three constant
                // columns claim 220 points.
                columns.RelativeColumn(3);
                columns.ConstantColumn(100);
                columns.ConstantColumn(60);
                columns.ConstantColumn(60);
            });

            // Header row
            table.Header(header =>
            {
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(8)
                    .Text("Category").Bold().FontSize(9).FontColor(ReportStyles.TextSecondary);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(8).AlignRight()
                    .Text("Amount").Bold().FontSize(9).FontColor(ReportStyles.TextSecondary);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(8).AlignRight()
                    .Text("%").Bold().FontSize(9).FontColor(ReportStyles.TextSecondary);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(8).AlignRight()
                    .Text("Count").Bold().FontSize(9).FontColor(ReportStyles.TextSecondary);
            });

            // OrderByDescending is a stable sort, so categories with equal amounts keep their
            // input order.
            var groups = _data.DetailGroups.OrderByDescending(g => g.Amount).ToList();
            foreach (var group in groups)
            {
                // Every category row in this table gets the same shaded colour, which sets group
                // rows apart from the unshaded subcategory rows.
                var bgColor = Color.FromHex(ReportStyles.AlternateRowBg);

                table.Cell().Background(bgColor).Padding(6).Text(group.Category).Bold().FontSize(10);
                table.Cell().Background(bgColor).Padding(6).AlignRight().Text(ReportStyles.FormatCurrency(group.Amount)).Bold().FontSize(10);
                table.Cell().Background(bgColor).Padding(6).AlignRight().Text($"{group.Percentage:F1}%").Bold().FontSize(9).FontColor(ReportStyles.TextSecondary);
                table.Cell().Background(bgColor).Padding(6).AlignRight().Text(group.TransactionCount.ToString()).Bold().FontSize(9).FontColor(ReportStyles.TextSecondary);

                // QuestPDF fills table cells left to right, so each subcategory row must add
                // exactly four cells or every later row shifts.
                var subs = group.Subcategories.OrderByDescending(s => s.Amount).ToList();
                foreach (var sub in subs)
                {
                    table.Cell().PaddingLeft(20).PaddingVertical(6).PaddingRight(6).Text(sub.Subcategory).FontSize(9).FontColor(ReportStyles.TextSecondary);
                    table.Cell().Padding(6).AlignRight().Text(ReportStyles.FormatCurrency(sub.Amount)).FontSize(9);
                    table.Cell().Padding(6).AlignRight().Text($"{sub.Percentage:F1}%").FontSize(9).FontColor(ReportStyles.TextSecondary);
                    table.Cell().Padding(6).AlignRight().Text(sub.TransactionCount.ToString()).FontSize(9).FontColor(ReportStyles.TextSecondary);
                }
            }
        });
    }

    /// <summary>
    /// Lists each transaction under its subcategory and category, with optional Account and Memo
    /// columns chosen by the transaction column set.
    /// </summary>
    private void ComposeTransactionsTable(IContainer container)
    {
        var colSpan = _data.TransactionColumnSet;
        var showAccount = colSpan == SpendingTransactionColumnSet.DatePayeeAccountMemoAmount;
        // Memo appears for two column sets and Account only for the set that also includes Memo,
        // so Account never shows without Memo.
        var showMemo = colSpan == SpendingTransactionColumnSet.DatePayeeMemoAmount || colSpan == SpendingTransactionColumnSet.DatePayeeAccountMemoAmount;
        // The count of three covers the gutter, Date and Payee columns, and the final one is
        // Amount. With DatePayeeAccountMemoAmount this gives 3 + 1 + 1 + 1 = 6.
        var totalCols = 3 + (showAccount ? 1 : 0) + (showMemo ? 1 : 0) + 1;

        container.Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                // The narrow 20-point first column is a blank gutter; every row below starts with
                // an empty cell to fill it.
                columns.ConstantColumn(20);
                columns.ConstantColumn(60);
                columns.RelativeColumn(2);
                if (showAccount) columns.RelativeColumn(1.2f);
                if (showMemo) columns.RelativeColumn(1.5f);
                columns.ConstantColumn(80);
            });

            table.Header(header =>
            {
                // This empty header cell matches the gutter column, so the header keeps one cell
                // per column.
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(6).Text("");
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(6).Text("Date").Bold().FontSize(9).FontColor(ReportStyles.TextSecondary);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(6).Text("Payee").Bold().FontSize(9).FontColor(ReportStyles.TextSecondary);
                if (showAccount)
                    header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(6).Text("Account").Bold().FontSize(9).FontColor(ReportStyles.TextSecondary);
                if (showMemo)
                    header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(6).Text("Memo").Bold().FontSize(9).FontColor(ReportStyles.TextSecondary);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(6).AlignRight().Text("Amount").Bold().FontSize(9).FontColor(ReportStyles.TextSecondary);
            });

            var groups = _data.DetailGroups.OrderByDescending(g => g.Amount).ToList();
            foreach (var group in groups)
            {
                var bgColor = Color.FromHex(ReportStyles.AlternateRowBg);

                table.Cell().Background(bgColor).Padding(6).Text("");
                // Category and subcategory rows span every column except the gutter and Amount.
                // With six columns this cell spans 4, giving 1 + 4 + 1 = 6 cells.
                table.Cell().ColumnSpan((uint)(totalCols - 2)).Background(bgColor).Padding(6).Text(group.Category).Bold().FontSize(10);
                table.Cell().Background(bgColor).Padding(6).AlignRight().Text(ReportStyles.FormatCurrency(group.Amount)).Bold().FontSize(10);

                var subs = group.Subcategories.OrderByDescending(s => s.Amount).ToList();
                foreach (var sub in subs)
                {
                    // This blank cell fills the gutter so the subcategory row stays aligned with
                    // the transaction rows under it.
                    table.Cell().PaddingVertical(4).Text("");
                    table.Cell().ColumnSpan((uint)(totalCols - 2)).PaddingLeft(8).PaddingVertical(4).PaddingRight(6).Text(sub.Subcategory).FontSize(9).FontColor(ReportStyles.TextSecondary);
                    table.Cell().PaddingVertical(4).PaddingRight(6).AlignRight().Text(ReportStyles.FormatCurrency(sub.Amount)).FontSize(9);

                    // Transactions are emitted in the order supplied and are not sorted. Each row
                    // adds exactly one cell per defined column.
                    foreach (var txn in sub.Transactions)
                    {
                        table.Cell().PaddingLeft(20).PaddingVertical(2).Text("");
                        // In a .NET custom format the slash is replaced by the current culture's
                        // date separator.
                        table.Cell().PaddingVertical(2).PaddingRight(4).Text(txn.Date.ToString("MM/dd/yyyy")).FontSize(9).FontColor(ReportStyles.TextSecondary);
                        table.Cell().PaddingVertical(2).PaddingRight(4).Text(txn.Payee).FontSize(9);
                        if (showAccount)
                            table.Cell().PaddingVertical(2).PaddingRight(4).Text(txn.AccountName ?? string.Empty).FontSize(9).FontColor(ReportStyles.TextSecondary);
                        if (showMemo)
                            table.Cell().PaddingVertical(2).PaddingRight(4).Text(txn.Memo ?? string.Empty).FontSize(9).FontColor(ReportStyles.TextSecondary);
                        table.Cell().PaddingVertical(2).PaddingRight(6).AlignRight().Text(ReportStyles.FormatCurrency(txn.Amount)).FontSize(9);
                    }
                }
            }
        });
    }

    /// <summary>
    /// Builds a four-column table of categories sorted by amount, with a horizontal bar sized by
    /// each category's percentage.
    /// </summary>
    private void ComposeCategoryTable(IContainer container)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                columns.RelativeColumn(3);
                columns.RelativeColumn(2);
                columns.ConstantColumn(100);
                columns.ConstantColumn(60);
            });

            // Header
            table.Header(header =>
            {
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(8)
                    .Text("Category").Bold().FontSize(9).FontColor(ReportStyles.TextSecondary);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(8)
                    .Text("").FontSize(9);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(8).AlignRight()
                    .Text("Amount").Bold().FontSize(9).FontColor(ReportStyles.TextSecondary);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(8).AlignRight()
                    .Text("%").Bold().FontSize(9).FontColor(ReportStyles.TextSecondary);
            });

            // Sorted by amount descending
            var sortedCategories = _data.Categories.OrderByDescending(c => c.Amount).ToList();
            // Rows alternate backgrounds: the first row is transparent, the second shaded, and so
            // on.
            var isAlternate = false;

            // Each category adds four cells. Its bar gets at least 2 shares so a tiny category
            // still shows a sliver, and the spacer at least 1. At 120% the bar takes 180 shares
            // against a spacer of 1, so it nearly fills the column.
            foreach (var cat in sortedCategories)
            {
                var bgColor = isAlternate ? Color.FromHex(ReportStyles.AlternateRowBg) : Colors.Transparent;

                // Percentage is on a 0–100 scale, so 100% takes 150 of 150 shares of the bar column and 40% takes 60.
                // The cast truncates, so 0.5% becomes 0.
                var barWidth = (int)((double)cat.Percentage * 1.5); // Scale to max ~150 shares

                // Category name
                table.Cell().Background(bgColor).Padding(6).Text(cat.Category).FontSize(10);

                // Bar visualization
                table.Cell().Background(bgColor).Padding(6).PaddingVertical(10).Row(row =>
                {
                    // Bar
                    row.RelativeItem(Math.Max(2, barWidth)).Height(8).Background(ReportStyles.PrimaryColor);
                    // Spacer
                    row.RelativeItem(Math.Max(1, 150 - barWidth));
                });

                // Amount
                table.Cell().Background(bgColor).Padding(6).AlignRight()
                    .Text(ReportStyles.FormatCurrency(cat.Amount)).FontSize(10);

                // Percentage
                table.Cell().Background(bgColor).Padding(6).AlignRight()
                    .Text($"{cat.Percentage:F1}%").FontSize(9).FontColor(ReportStyles.TextSecondary);

                // Toggled after the row is written, so the next category gets the other
                // background.
                isAlternate = !isAlternate;
            }
        });
    }

    /// <summary>
    /// Shows the data's TotalSpending as supplied. It is not summed from the table rows above, so
    /// it can differ from them if the data does.
    /// </summary>
    private void ComposeTotal(IContainer container)
    {
        container.Background(ReportStyles.PrimaryColor).Padding(12).Row(row =>
        {
            row.RelativeItem().Text("Total Spending")
                .Bold().FontSize(12).FontColor(Colors.White);

            // The fixed 120-point slot keeps the total amount right-aligned while the label takes
            // the remaining width.
            row.ConstantItem(120).AlignRight().Text(ReportStyles.FormatCurrency(_data.TotalSpending))
                .Bold().FontSize(14).FontColor(Colors.White);
        });
    }
}
