/*
 * Renders an income-versus-expense PDF with QuestPDF, filling the content area that
 * BaseReportDocument leaves to ComposeContent. ComposeContent picks one of three tables from the
 * data's view mode and then appends a summary band below whichever table was drawn. The detail and
 * transactions tables walk the same month, section and category hierarchy from DetailGroups. The
 * transactions table adds a narrow blank leading column and one line per transaction under each
 * category. Every label, amount and switch comes from the IncomeVsExpenseReportData given to the
 * constructor; this class only lays out and formats those values.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services.Reporting.Documents;

public class IncomeVsExpenseReportDocument : BaseReportDocument
{
    /// <summary>
    /// Source of every figure, label and mode switch. The constructor stores it with no null check,
    /// so a null here fails only when Title, Subtitle or a Compose method first reads from it.
    /// </summary>
    private readonly IncomeVsExpenseReportData _data;

    public override string Title => _data.Title;
    /// <summary>
    /// Whether the period label or the start and end dates end up in the subtitle is decided inside
    /// ReportStyles.FormatPeriodOrDateRange, not here.
    /// </summary>
    public override string Subtitle => ReportStyles.FormatPeriodOrDateRange(_data.PeriodLabel, _data.StartDate, _data.EndDate);
    /// <summary>
    /// The wide tables rely on the extra width: in the monthly table 370 points go to fixed columns
    /// and only the remainder is left for the month name.
    /// </summary>
    public override PageOrientation DefaultOrientation => PageOrientation.Landscape;

    /// <summary>
    /// companyName is optional and is passed straight to the base document; this class never reads
    /// it.
    /// </summary>
    public IncomeVsExpenseReportDocument(IncomeVsExpenseReportData data, string? companyName = null)
        : base(companyName)
    {
        _data = data;
    }

    protected override void ComposeContent(IContainer container)
    {
        container.Column(column =>
        {
            // Sets a 12-point gap between the chosen table and the summary band that follows it.
            column.Spacing(12);

            // Any view mode other than Detail or Transactions, including a value this switch does
            // not name, falls through to the monthly table.
            switch (_data.ViewMode)
            {
                case IncomeExpensePrintViewMode.Detail:
                    column.Item().Element(ComposeDetailTable);
                    break;
                case IncomeExpensePrintViewMode.Transactions:
                    column.Item().Element(ComposeTransactionsTable);
                    break;
                default:
                    column.Item().Element(ComposeMonthlyTable);
                    break;
            }

            // Placed after the switch so every view mode ends with the same totals band.
            column.Item().Element(ComposeSummary);
        });
    }

    /// <summary>
    /// Emits one five-cell row per MonthlyData entry under a repeating header; an empty MonthlyData
    /// yields a header with no body rows.
    /// </summary>
    private void ComposeMonthlyTable(IContainer container)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                // The relative month column takes whatever width remains after the four constant
                // columns (100 + 100 + 100 + 70 = 370 points).
                columns.RelativeColumn(2);
                columns.ConstantColumn(100);
                columns.ConstantColumn(100);
                columns.ConstantColumn(100);
                columns.ConstantColumn(70);
            });

            // QuestPDF repeats a table's Header block at the top of each page when the table
            // breaks across pages.
            table.Header(header =>
            {
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(8)
                    .Text("Month").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(8).AlignRight()
                    .Text("Income").FontSize(9).Bold().FontColor(ReportStyles.SecondaryColor);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(8).AlignRight()
                    .Text("Expenses").FontSize(9).Bold().FontColor(ReportStyles.NegativeColor);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(8).AlignRight()
                    .Text("Net").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(8).AlignRight()
                    .Text("Savings").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
            });

            // Used only for zebra striping: rows 0, 2, 4 stay transparent and rows 1, 3, 5 get
            // AlternateRowBg.
            var rowIndex = 0;
            foreach (var month in _data.MonthlyData)
            {
                var rowBg = rowIndex % 2 == 0 ? Colors.Transparent : Color.FromHex(ReportStyles.AlternateRowBg);
                // Net as a percentage of income, with 0 substituted whenever income is zero or
                // negative, so the division never sees a zero divisor. Example: income 4000 and
                // net 600 give 15; income 3000 and net -450 give -15, which is drawn in the
                // negative colour.
                var savingsRate = month.Income > 0 ? (month.Net / month.Income * 100) : 0;

                table.Cell().Background(rowBg).Padding(6).Text(month.Month).FontSize(10);
                table.Cell().Background(rowBg).Padding(6).AlignRight().Text(ReportStyles.FormatCurrency(month.Income, true)).FontSize(10);
                table.Cell().Background(rowBg).Padding(6).AlignRight().Text(ReportStyles.FormatCurrency(month.Expenses, true)).FontSize(10);
                table.Cell().Background(rowBg).Padding(6).AlignRight().Text(text =>
                {
                    // A net of exactly zero counts as non-negative and takes the positive colour.
                    var color = month.Net >= 0 ? ReportStyles.SecondaryColor : ReportStyles.NegativeColor;
                    text.Span(ReportStyles.FormatCurrency(month.Net, true)).FontSize(10).FontColor(color);
                });
                table.Cell().Background(rowBg).Padding(6).AlignRight().Text(text =>
                {
                    var color = savingsRate >= 0 ? ReportStyles.SecondaryColor : ReportStyles.NegativeColor;
                    // F0 prints the rate with no decimal places, so the 15 from the example above
                    // appears as "15%".
                    text.Span($"{savingsRate:F0}%").FontSize(9).FontColor(color);
                });

                rowIndex++;
            }
        });
    }

    /// <summary>
    /// Builds a three-level table of months, sections and categories. QuestPDF places cells left to
    /// right and wraps after the fifth, so every row at every level must emit exactly five cells.
    /// One cell too many or too few shifts every later row out of its column.
    /// </summary>
    private void ComposeDetailTable(IContainer container)
    {
        container.Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                columns.RelativeColumn(3);
                columns.ConstantColumn(100);
                columns.ConstantColumn(100);
                columns.ConstantColumn(100);
                columns.ConstantColumn(60);
            });

            table.Header(header =>
            {
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(8)
                    .Text("Month / Section / Category").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(8).AlignRight()
                    .Text("Income").FontSize(9).Bold().FontColor(ReportStyles.SecondaryColor);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(8).AlignRight()
                    .Text("Expenses").FontSize(9).Bold().FontColor(ReportStyles.NegativeColor);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(8).AlignRight()
                    .Text("Net").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(8).AlignRight()
                    .Text("Count").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
            });

            // Only month rows carry this shading; section and category rows below them have no
            // background.
            var monthBg = Color.FromHex(ReportStyles.AlternateRowBg);

            foreach (var monthDetail in _data.DetailGroups)
            {
                // The month's net decides its colour. The income and expense cells of the month
                // row keep fixed colours.
                var monthNetColor = monthDetail.Net >= 0 ? ReportStyles.SecondaryColor : ReportStyles.NegativeColor;

                table.Cell().Background(monthBg).Padding(6).Text(monthDetail.MonthLabel)
                    .FontSize(10).Bold();
                table.Cell().Background(monthBg).Padding(6).AlignRight()
                    .Text(ReportStyles.FormatCurrency(monthDetail.Income, true))
                    .FontSize(10).Bold().FontColor(ReportStyles.SecondaryColor);
                table.Cell().Background(monthBg).Padding(6).AlignRight()
                    .Text(ReportStyles.FormatCurrency(monthDetail.Expenses, true))
                    .FontSize(10).Bold().FontColor(ReportStyles.NegativeColor);
                table.Cell().Background(monthBg).Padding(6).AlignRight()
                    .Text(ReportStyles.FormatCurrency(monthDetail.Net, true))
                    .FontSize(10).Bold().FontColor(monthNetColor);
                table.Cell().Background(monthBg).Padding(6).AlignRight()
                    .Text(monthDetail.TransactionCount.ToString())
                    .FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);

                // A section row puts its amount in either the Income or the Expenses column,
                // depending on IsIncome. The other of the two columns gets an empty cell, so the
                // row still fills all five cells.
                foreach (var section in monthDetail.Sections)
                {
                    var sectionColor = section.IsIncome ? ReportStyles.SecondaryColor : ReportStyles.NegativeColor;

                    table.Cell().PaddingLeft(20).PaddingVertical(5).PaddingRight(6)
                        .Text(section.SectionName).FontSize(9).Bold().FontColor(sectionColor);
                    // The order of the amount cell and the empty cell is what places the figure.
                    // For income it is amount then blank; for expenses it is blank then amount.
                    // Swapping them moves the figure under the wrong header.
                    if (section.IsIncome)
                    {
                        table.Cell().PaddingVertical(5).PaddingRight(6).AlignRight()
                            .Text(ReportStyles.FormatCurrency(section.Amount, true))
                            .FontSize(9).Bold().FontColor(sectionColor);
                        table.Cell().Text("");
                    }
                    else
                    {
                        table.Cell().Text("");
                        table.Cell().PaddingVertical(5).PaddingRight(6).AlignRight()
                            .Text(ReportStyles.FormatCurrency(section.Amount, true))
                            .FontSize(9).Bold().FontColor(sectionColor);
                    }
                    // Sections and categories leave the Net column empty; only month rows show a
                    // net figure.
                    table.Cell().Text("");
                    table.Cell().PaddingVertical(5).PaddingRight(6).AlignRight()
                        .Text(section.TransactionCount.ToString())
                        .FontSize(9).FontColor(ReportStyles.TextSecondary);

                    // Categories are indented 40 points against 20 for sections. Each takes its
                    // colour from its own IsIncome flag, not from the section it sits in.
                    foreach (var category in section.Categories)
                    {
                        var catColor = category.IsIncome ? ReportStyles.SecondaryColor : ReportStyles.NegativeColor;

                        table.Cell().PaddingLeft(40).PaddingVertical(3).PaddingRight(6)
                            .Text(category.CategoryName).FontSize(9).FontColor(ReportStyles.TextSecondary);
                        if (category.IsIncome)
                        {
                            table.Cell().PaddingVertical(3).PaddingRight(6).AlignRight()
                                .Text(ReportStyles.FormatCurrency(category.Amount, true))
                                .FontSize(9).FontColor(catColor);
                            table.Cell().Text("");
                        }
                        else
                        {
                            table.Cell().Text("");
                            table.Cell().PaddingVertical(3).PaddingRight(6).AlignRight()
                                .Text(ReportStyles.FormatCurrency(category.Amount, true))
                                .FontSize(9).FontColor(catColor);
                        }
                        table.Cell().Text("");
                        table.Cell().PaddingVertical(3).PaddingRight(6).AlignRight()
                            .Text(category.TransactionCount.ToString())
                            .FontSize(9).FontColor(ReportStyles.TextSecondary);
                    }
                }
            }
        });
    }

    /// <summary>
    /// Extends the detail layout with individual transactions. The column set, read once before the
    /// table is built, decides which optional fields each transaction line shows.
    /// </summary>
    private void ComposeTransactionsTable(IContainer container)
    {
        var columnSet = _data.TransactionColumnSet;
        // Only the set that includes Account shows the account column. Both memo-bearing sets show
        // the memo. Any other set shows neither, leaving date, payee and amount.
        var showAccount = columnSet == IncomeExpenseTransactionColumnSet.DatePayeeAccountMemoAmount;
        var showMemo = columnSet == IncomeExpenseTransactionColumnSet.DatePayeeMemoAmount
            || columnSet == IncomeExpenseTransactionColumnSet.DatePayeeAccountMemoAmount;

        container.Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                // Six columns: a fixed 20-point leading column followed by five columns matching
                // the detail table. Every row here must therefore emit six cells.
                columns.ConstantColumn(20);
                columns.RelativeColumn(2.5f);
                columns.RelativeColumn(2.5f);
                columns.RelativeColumn(2);
                columns.ConstantColumn(90);
                columns.ConstantColumn(50);
            });

            table.Header(header =>
            {
                // Empty header cell that sits above the leading column.
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(6).Text("");
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(6)
                    .Text("Month / Section / Category").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(6).AlignRight()
                    .Text("Income").FontSize(9).Bold().FontColor(ReportStyles.SecondaryColor);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(6).AlignRight()
                    .Text("Expenses").FontSize(9).Bold().FontColor(ReportStyles.NegativeColor);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(6).AlignRight()
                    .Text("Net").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(6).AlignRight()
                    .Text("Count").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
            });

            var monthBg = Color.FromHex(ReportStyles.AlternateRowBg);

            foreach (var monthDetail in _data.DetailGroups)
            {
                var monthNetColor = monthDetail.Net >= 0 ? ReportStyles.SecondaryColor : ReportStyles.NegativeColor;

                // Month rows open with a shaded blank cell in the leading column so the month
                // label lands in the second column.
                table.Cell().Background(monthBg).Padding(6).Text("");
                table.Cell().Background(monthBg).Padding(6).Text(monthDetail.MonthLabel)
                    .FontSize(10).Bold();
                table.Cell().Background(monthBg).Padding(6).AlignRight()
                    .Text(ReportStyles.FormatCurrency(monthDetail.Income, true))
                    .FontSize(10).Bold().FontColor(ReportStyles.SecondaryColor);
                table.Cell().Background(monthBg).Padding(6).AlignRight()
                    .Text(ReportStyles.FormatCurrency(monthDetail.Expenses, true))
                    .FontSize(10).Bold().FontColor(ReportStyles.NegativeColor);
                table.Cell().Background(monthBg).Padding(6).AlignRight()
                    .Text(ReportStyles.FormatCurrency(monthDetail.Net, true))
                    .FontSize(10).Bold().FontColor(monthNetColor);
                table.Cell().Background(monthBg).Padding(6).AlignRight()
                    .Text(monthDetail.TransactionCount.ToString())
                    .FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);

                foreach (var section in monthDetail.Sections)
                {
                    var sectionColor = section.IsIncome ? ReportStyles.SecondaryColor : ReportStyles.NegativeColor;

                    // Blank leading cell that keeps a section row at six cells.
                    table.Cell().Text("");
                    table.Cell().PaddingLeft(20).PaddingVertical(4).PaddingRight(6)
                        .Text(section.SectionName).FontSize(9).Bold().FontColor(sectionColor);
                    if (section.IsIncome)
                    {
                        table.Cell().PaddingVertical(4).PaddingRight(6).AlignRight()
                            .Text(ReportStyles.FormatCurrency(section.Amount, true))
                            .FontSize(9).Bold().FontColor(sectionColor);
                        table.Cell().Text("");
                    }
                    else
                    {
                        table.Cell().Text("");
                        table.Cell().PaddingVertical(4).PaddingRight(6).AlignRight()
                            .Text(ReportStyles.FormatCurrency(section.Amount, true))
                            .FontSize(9).Bold().FontColor(sectionColor);
                    }
                    // The Net column stays empty for sections, as in the detail table.
                    table.Cell().Text("");
                    table.Cell().PaddingVertical(4).PaddingRight(6).AlignRight()
                        .Text(section.TransactionCount.ToString())
                        .FontSize(9).FontColor(ReportStyles.TextSecondary);

                    foreach (var category in section.Categories)
                    {
                        var catColor = category.IsIncome ? ReportStyles.SecondaryColor : ReportStyles.NegativeColor;

                        // Blank leading cell that keeps a category row at six cells.
                        table.Cell().Text("");
                        table.Cell().PaddingLeft(40).PaddingVertical(3).PaddingRight(6)
                            .Text(category.CategoryName).FontSize(9).FontColor(ReportStyles.TextSecondary);
                        if (category.IsIncome)
                        {
                            table.Cell().PaddingVertical(3).PaddingRight(6).AlignRight()
                                .Text(ReportStyles.FormatCurrency(category.Amount, true))
                                .FontSize(9).FontColor(catColor);
                            table.Cell().Text("");
                        }
                        else
                        {
                            table.Cell().Text("");
                            table.Cell().PaddingVertical(3).PaddingRight(6).AlignRight()
                                .Text(ReportStyles.FormatCurrency(category.Amount, true))
                                .FontSize(9).FontColor(catColor);
                        }
                        table.Cell().Text("");
                        table.Cell().PaddingVertical(3).PaddingRight(6).AlignRight()
                            .Text(category.TransactionCount.ToString())
                            .FontSize(9).FontColor(ReportStyles.TextSecondary);

                        // Each transaction emits a blank leading cell plus one cell spanning the
                        // other five columns, which keeps the six-cell count. The spanning cell
                        // lays out its own row, independent of the table's column widths.
                        foreach (var tx in category.Transactions)
                        {
                            table.Cell().Text("");
                            // The 60-point indent continues the 20/40 step used for sections and
                            // categories, placing transactions one level deeper.
                            table.Cell().ColumnSpan(5).PaddingLeft(60).PaddingVertical(2).PaddingRight(6)
                                .Element(c => ComposeTransactionRow(c, tx, showAccount, showMemo));
                        }
                    }
                }
            }
        });
    }

    /// <summary>
    /// Lays out one transaction as a horizontal row. The date takes 60 fixed points and the amount
    /// 80, and the relative items share whatever is left. With both optional columns shown, payee
    /// gets 2 of 4.7 parts, account 1.2 and memo 1.5.
    /// </summary>
    private static void ComposeTransactionRow(
        IContainer container, TransactionDetailData tx, bool showAccount, bool showMemo)
    {
        container.Row(row =>
        {
            // In .NET custom date formats "/" is replaced by the current culture's date separator,
            // so under a culture that uses "." the date prints with dots.
            row.ConstantItem(60).Text(tx.Date.ToString("MM/dd/yyyy")).FontSize(9).FontColor(ReportStyles.TextSecondary);
            row.RelativeItem(2).PaddingLeft(4).Text(tx.Payee).FontSize(9);
            if (showAccount)
                row.RelativeItem(1.2f).PaddingLeft(4).Text(tx.AccountName ?? string.Empty).FontSize(9).FontColor(ReportStyles.TextSecondary);
            if (showMemo)
                row.RelativeItem(1.5f).PaddingLeft(4).Text(tx.Memo ?? string.Empty).FontSize(9).FontColor(ReportStyles.TextSecondary);
            // The fixed-width, right-aligned amount sits at the far right of every transaction
            // line regardless of which optional columns are present.
            row.ConstantItem(80).AlignRight().Text(ReportStyles.FormatCurrency(tx.Amount, true)).FontSize(9);
        });
    }

    /// <summary>
    /// Draws a coloured band with total income and total expenses on the left and the net amount on
    /// the right. All three are read directly from the data's totals rather than summed from the
    /// table rows above.
    /// </summary>
    private void ComposeSummary(IContainer container)
    {
        container.Background(ReportStyles.PrimaryColor).Padding(12).Row(row =>
        {
            row.RelativeItem().Column(col =>
            {
                col.Item().Text("Period Summary").FontSize(12).Bold().FontColor(Colors.White);
                col.Item().PaddingTop(8).Row(innerRow =>
                {
                    innerRow.RelativeItem().Text(text =>
                    {
                        // A white with reduced alpha dims the label, so the bold full-white figure
                        // after it stands out.
                        text.Span("Total Income: ").FontSize(10).FontColor(Colors.White.WithAlpha(200));
                        text.Span(ReportStyles.FormatCurrency(_data.TotalIncome, true)).FontSize(10).Bold().FontColor(Colors.White);
                    });
                });
                col.Item().Row(innerRow =>
                {
                    innerRow.RelativeItem().Text(text =>
                    {
                        text.Span("Total Expenses: ").FontSize(10).FontColor(Colors.White.WithAlpha(200));
                        text.Span(ReportStyles.FormatCurrency(_data.TotalExpenses, true)).FontSize(10).Bold().FontColor(Colors.White);
                    });
                });
            });
            // The net block takes a fixed 150 points, and the left column expands into the rest of
            // the band.
            row.ConstantItem(150).AlignRight().AlignMiddle().Column(col =>
            {
                col.Item().AlignRight().Text("Net Amount").FontSize(9).FontColor(Colors.White.WithAlpha(200));
                // The net amount is always drawn in white at 18 points. Unlike the table's net
                // cells, its colour does not change with its sign.
                col.Item().AlignRight().Text(ReportStyles.FormatCurrency(_data.NetAmount, true)).FontSize(18).Bold().FontColor(Colors.White);
            });
        });
    }
}
