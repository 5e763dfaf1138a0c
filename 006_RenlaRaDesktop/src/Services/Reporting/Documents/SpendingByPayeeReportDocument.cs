/*
 * Lays out the body of a spending-by-payee PDF with QuestPDF, on top of BaseReportDocument, which
 * this class feeds a title, a subtitle and an orientation. ComposeContent picks one of three
 * tables from the data's view mode: a payee summary with proportional bars, a payee-by-category
 * breakdown, or transactions nested under payee and category. It then always adds a total banner.
 * Every table reads the same report data held in _data and sorts payees and categories by
 * descending amount before emitting cells. QuestPDF fills table cells left to right, so each row
 * must emit exactly as many cells as its table defines columns, or later rows shift out of
 * alignment.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;

namespace RenlaRa.Desktop.Services.Reporting.Documents;

public class SpendingByPayeeReportDocument : BaseReportDocument
{
    /// <summary>
    /// Set once by the constructor and never null-checked, so a null argument fails only later,
    /// when Title, Subtitle or the content is read.
    /// </summary>
    private readonly SpendingByPayeeReportData _data;

    public override string Title => _data.Title;
    /// <summary>
    /// Shows either the period label or the start and end dates, as chosen by the ReportStyles
    /// helper.
    /// </summary>
    public override string? Subtitle => ReportStyles.FormatPeriodOrDateRange(_data.PeriodLabel, _data.StartDate, _data.EndDate);
    public override PageOrientation DefaultOrientation => PageOrientation.Portrait;

    /// <summary>
    /// The company name is optional and is simply passed to the base document.
    /// </summary>
    public SpendingByPayeeReportDocument(SpendingByPayeeReportData data, string? companyName = null)
        : base(companyName)
    {
        _data = data;
    }

    protected override void ComposeContent(QuestPDF.Infrastructure.IContainer container)
    {
        container.Column(column =>
        {
            // Puts 12 points between the chosen table and the total banner below it.
            column.Spacing(12);

            // The default branch serves the payee summary and also any ViewMode value not named in
            // the cases.
            switch (_data.ViewMode)
            {
                case SpendingReportPrintViewMode.Detail:
                    column.Item().Element(ComposeDetailTable);
                    break;
                case SpendingReportPrintViewMode.Transactions:
                    column.Item().Element(ComposeTransactionsTable);
                    break;
                default:
                    column.Item().Element(ComposePayeeTable);
                    break;
            }

            // Added after whichever table was chosen, so the total banner appears in every view.
            column.Item().Element(ComposeTotal);
        });
    }

    private void ComposeDetailTable(QuestPDF.Infrastructure.IContainer container)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                // Payee or category names take all width left after the fixed amount (100),
                // percent (60) and count (60) columns.
                columns.RelativeColumn(3);
                columns.ConstantColumn(100);
                columns.ConstantColumn(60);
                columns.ConstantColumn(60);
            });

            table.Header(header =>
            {
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(8).Text("Payee / Category")
                    .FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(8).AlignRight().Text("Amount")
                    .FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(8).AlignRight().Text("%")
                    .FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(8).AlignRight().Text("Count")
                    .FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
            });

            // Largest payee first, and OrderByDescending is stable, so payees with equal amounts
            // keep their source order.
            foreach (var group in _data.DetailGroups.OrderByDescending(g => g.Amount).ToList())
            {
                // Only payee rows are shaded and category rows stay plain, which visually groups
                // each payee with the categories under it.
                var payeeBgColor = QuestPDF.Infrastructure.Color.FromHex(ReportStyles.AlternateRowBg);
                table.Cell().Background(payeeBgColor).Padding(6).Text(group.Payee)
                    .FontSize(10).Bold();
                table.Cell().Background(payeeBgColor).Padding(6).AlignRight().Text(ReportStyles.FormatCurrency(group.Amount, true))
                    .FontSize(10).Bold();
                // Prints the supplied percentage with one decimal, for example 12.34 becomes
                // "12.3%", and computes nothing here.
                table.Cell().Background(payeeBgColor).Padding(6).AlignRight().Text($"{group.Percentage:F1}%")
                    .FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                table.Cell().Background(payeeBgColor).Padding(6).AlignRight().Text(group.TransactionCount.ToString())
                    .FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);

                // Each category row emits four cells to match the four columns, and the 20-point
                // left padding indents the category under its payee.
                foreach (var cat in group.Categories.OrderByDescending(c => c.Amount).ToList())
                {
                    table.Cell().PaddingLeft(20).PaddingVertical(6).PaddingRight(6).Text(cat.Category)
                        .FontSize(9).FontColor(ReportStyles.TextSecondary);
                    table.Cell().Padding(6).AlignRight().Text(ReportStyles.FormatCurrency(cat.Amount, true))
                        .FontSize(9);
                    table.Cell().Padding(6).AlignRight().Text($"{cat.Percentage:F1}%")
                        .FontSize(9).FontColor(ReportStyles.TextSecondary);
                    table.Cell().Padding(6).AlignRight().Text(cat.TransactionCount.ToString())
                        .FontSize(9).FontColor(ReportStyles.TextSecondary);
                }
            }
        });
    }

    private void ComposeTransactionsTable(QuestPDF.Infrastructure.IContainer container)
    {
        var mode = _data.TransactionColumnSet;
        // The account column appears only in the full column set, while memo appears in two of
        // them.
        var showAccount = mode == SpendingTransactionColumnSet.DatePayeeAccountMemoAmount;
        var showMemo = mode == SpendingTransactionColumnSet.DatePayeeMemoAmount || mode == SpendingTransactionColumnSet.DatePayeeAccountMemoAmount;

        // The base of four counts the blank gutter, date, payee and amount columns, so the full
        // set gives 6 columns and the date-payee-amount set gives 4.
        var columnCount = 4 + (showAccount ? 1 : 0) + (showMemo ? 1 : 0);
        // Payee and category rows use a gutter cell, one spanning cell and an amount cell, so the
        // span is the column count minus 2. For example, 6 columns give a span of 4 and 4 columns
        // give a span of 2.
        var payeeSpanWidth = (uint)(columnCount - 2);

        container.Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                // A narrow blank leading column acts as a gutter so payee and category rows stand
                // out from transaction rows.
                columns.ConstantColumn(20);
                columns.ConstantColumn(60);
                columns.RelativeColumn(2);
                if (showAccount)
                    columns.RelativeColumn(1.2f);
                if (showMemo)
                    columns.RelativeColumn(1.5f);
                columns.ConstantColumn(80);
            });

            table.Header(header =>
            {
                // An empty header cell sits over the gutter, keeping the header in step with the
                // column definitions.
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(6).Text("");
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(6).Text("Date")
                    .FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(6).Text("Payee")
                    .FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                if (showAccount)
                {
                    header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(6).Text("Account")
                        .FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                }
                if (showMemo)
                {
                    header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(6).Text("Memo")
                        .FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                }
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(6).AlignRight().Text("Amount")
                    .FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
            });

            var payeeBgColor = QuestPDF.Infrastructure.Color.FromHex(ReportStyles.AlternateRowBg);

            foreach (var group in _data.DetailGroups.OrderByDescending(g => g.Amount).ToList())
            {
                // Gutter, span and amount together fill exactly columnCount cells, which keeps the
                // following rows aligned.
                table.Cell().Background(payeeBgColor).Padding(6).Text("");
                table.Cell().ColumnSpan(payeeSpanWidth).Background(payeeBgColor).Padding(6).Text(group.Payee)
                    .FontSize(10).Bold();
                table.Cell().Background(payeeBgColor).Padding(6).AlignRight().Text(ReportStyles.FormatCurrency(group.Amount, true))
                    .FontSize(10).Bold();

                // Categories are sorted by amount just like payees, and each category row has the
                // same gutter, span and amount shape as a payee row.
                foreach (var cat in group.Categories.OrderByDescending(c => c.Amount).ToList())
                {
                    table.Cell().PaddingVertical(4).Text("");
                    table.Cell().ColumnSpan(payeeSpanWidth).PaddingLeft(8).PaddingVertical(4).PaddingRight(6).Text(cat.Category)
                        .FontSize(9).FontColor(ReportStyles.TextSecondary);
                    table.Cell().PaddingVertical(4).PaddingRight(6).AlignRight().Text(ReportStyles.FormatCurrency(cat.Amount, true))
                        .FontSize(9);

                    // Transactions are printed in the order the data supplies, with no sorting
                    // here.
                    foreach (var txn in cat.Transactions)
                    {
                        table.Cell().PaddingLeft(20).PaddingVertical(2).Text("");
                        // In a .NET custom format "/" is the culture's date separator, so the
                        // printed separator follows the current culture.
                        table.Cell().PaddingVertical(2).PaddingRight(4).Text(txn.Date.ToString("MM/dd/yyyy"))
                            .FontSize(9).FontColor(ReportStyles.TextSecondary);
                        // Shows each transaction's own payee, not the group heading.
                        table.Cell().PaddingVertical(2).PaddingRight(4).Text(txn.Payee)
                            .FontSize(9);
                        if (showAccount)
                        {
                            // A null account name prints as a blank cell, so the row still fills
                            // all its columns.
                            table.Cell().PaddingVertical(2).PaddingRight(4).Text(txn.AccountName ?? string.Empty)
                                .FontSize(9).FontColor(ReportStyles.TextSecondary);
                        }
                        if (showMemo)
                        {
                            // A null memo prints as a blank cell, for the same reason.
                            table.Cell().PaddingVertical(2).PaddingRight(4).Text(txn.Memo ?? string.Empty)
                                .FontSize(9).FontColor(ReportStyles.TextSecondary);
                        }
                        // The amount cell closes the row, so every transaction row emits exactly
                        // columnCount cells whichever optional columns are shown.
                        table.Cell().PaddingVertical(2).PaddingRight(6).AlignRight().Text(ReportStyles.FormatCurrency(txn.Amount, true))
                            .FontSize(9);
                    }
                }
            }
        });
    }

    private void ComposePayeeTable(QuestPDF.Infrastructure.IContainer container)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                // The second column holds the proportional bar and has a blank header, so the
                // table has five columns in all.
                columns.RelativeColumn(3);
                columns.RelativeColumn(2);
                columns.ConstantColumn(100);
                columns.ConstantColumn(60);
                columns.ConstantColumn(50);
            });

            table.Header(header =>
            {
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(8).Text("Payee")
                    .FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(8).Text("")
                    .FontSize(9);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(8).AlignRight().Text("Amount")
                    .FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(8).AlignRight().Text("%")
                    .FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(8).AlignRight().Text("Count")
                    .FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
            });

            var payees = _data.Payees.OrderByDescending(p => p.Amount).ToList();
            // Starts false, so the first row is transparent, the second shaded, and so on.
            bool alternate = false;

            foreach (var payee in payees)
            {
                var bgColor = alternate ? QuestPDF.Infrastructure.Color.FromHex(ReportStyles.AlternateRowBg) : Colors.Transparent;
                // The bar is drawn in proportion to the percentage within the bar column, so 100%
                // fills the column and 40% fills 40% of it.
                var barShare = Math.Clamp((float)payee.Percentage, 0f, 100f);

                table.Cell().Background(bgColor).Padding(6).Text(payee.Payee)
                    .FontSize(10);
                // The 2-point stub is always drawn, so even a 0% payee shows a tick. The filled
                // and empty items split the remaining width by weights barShare and 100 -
                // barShare, so 40 gives a 40:60 split. The guards skip a zero-weight item at 0 and
                // at 100, and clamping means a negative percentage shows only the stub while one
                // over 100 fills the column.
                table.Cell().Background(bgColor).Padding(6).PaddingVertical(10).Row(row =>
                {
                    row.ConstantItem(2).Height(8).Background(ReportStyles.PrimaryColor);
                    if (barShare > 0f)
                        row.RelativeItem(barShare).Height(8).Background(ReportStyles.PrimaryColor);
                    if (barShare < 100f)
                        row.RelativeItem(100f - barShare);
                });
                table.Cell().Background(bgColor).Padding(6).AlignRight().Text(ReportStyles.FormatCurrency(payee.Amount, true))
                    .FontSize(10);
                table.Cell().Background(bgColor).Padding(6).AlignRight().Text($"{payee.Percentage:F1}%")
                    .FontSize(9).FontColor(ReportStyles.TextSecondary);
                table.Cell().Background(bgColor).Padding(6).AlignRight().Text(payee.TransactionCount.ToString())
                    .FontSize(9).FontColor(ReportStyles.TextSecondary);

                // Flipped once per payee, after all five cells of that row are emitted.
                alternate = !alternate;
            }
        });
    }

    private void ComposeTotal(QuestPDF.Infrastructure.IContainer container)
    {
        // The total comes from the data's TotalSpending and is not summed from the rows shown
        // above it.
        container.Background(ReportStyles.PrimaryColor)
            .Padding(12)
            .Row(row =>
            {
                row.RelativeItem().Text("Total Spending")
                    .FontSize(12).Bold().FontColor(Colors.White);
                // A fixed 120-point item keeps the amount right-aligned, while the label takes the
                // rest of the row.
                row.ConstantItem(120).AlignRight().Text(ReportStyles.FormatCurrency(_data.TotalSpending, true))
                    .FontSize(14).Bold().FontColor(Colors.White);
            });
    }
}
