/*
 * Builds a cash flow statement PDF by overriding ComposeContent to stack four blocks in one
 * column: the beginning balance, a money-in section, a money-out section, and a summary with the
 * net cash flow and ending balance. Every label and amount is read from the CashFlowReportData
 * given to the constructor. Section totals, net flow and ending balance are printed as supplied
 * and are not recomputed from the listed items. Both item sections draw their rows through the
 * shared ComposeLineItem helper, so the rows look the same.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services.Reporting.Documents;

/// <summary>
/// Cash Flow Report PDF document.
/// </summary>
public class CashFlowReportDocument : BaseReportDocument
{
    /// <summary>
    /// Holds the only data source for the title, subtitle and every figure. It is set once in the
    /// constructor and only read after that.
    /// </summary>
    private readonly CashFlowReportData _data;

    public override string Title => _data.Title;
    public override string Subtitle => ReportStyles.FormatPeriodOrDateRange(_data.PeriodLabel, _data.StartDate, _data.EndDate);
    public override PageOrientation DefaultOrientation => PageOrientation.Portrait;

    /// <summary>
    /// The data is stored without a null check, so a null argument only fails later, when a member
    /// reads from _data.
    /// </summary>
    public CashFlowReportDocument(CashFlowReportData data, string? companyName = null)
        : base(companyName)
    {
        _data = data;
    }

    protected override void ComposeContent(IContainer container)
    {
        container.Column(column =>
        {
            // Puts a 12-point gap between the four top-level blocks only. Rows inside a section
            // get their spacing from their own padding.
            column.Spacing(12);

            column.Item().Element(ComposeOpeningBalance);
            column.Item().Element(ComposeIncomeSection);
            column.Item().Element(ComposeExpenseSection);
            column.Item().Element(ComposeSummary);
        });
    }

    private void ComposeOpeningBalance(IContainer container)
    {
        container.Background(ReportStyles.AlternateRowBg)
            .Padding(10)
            .Row(row =>
            {
                row.RelativeItem()
                    .Text("Beginning Balance")
                    .FontSize(10)
                    .FontColor(ReportStyles.TextSecondary);

                // A fixed 120-point amount column is used by every row in the document, so the
                // figures line up vertically across all sections.
                row.ConstantItem(120)
                    .AlignRight()
                    .Text(ReportStyles.FormatCurrency(_data.StartingBalance, true))
                    .FontSize(10);
            });
    }

    private void ComposeIncomeSection(IContainer container)
    {
        container.Column(column =>
        {
            // Section Header
            column.Item()
                .Background(ReportStyles.SectionHeaderBg)
                .Padding(8)
                .Row(row =>
                {
                    row.RelativeItem()
                        .Text("MONEY IN")
                        .FontSize(11)
                        .Bold()
                        .FontColor(ReportStyles.SecondaryColor);
                });

            // Income Items
            foreach (var item in _data.IncomeItems)
            {
                column.Item().Element(c => ComposeLineItem(c, item));
            }

            // Total
            column.Item()
                .BorderTop(1)
                .BorderColor(ReportStyles.BorderColor)
                .PaddingTop(4)
                .Padding(8)
                .Row(row =>
                {
                    row.RelativeItem()
                        .Text("Total Money In")
                        .FontSize(10)
                        .Bold();

                    row.ConstantItem(120)
                        .AlignRight()
                        .Text(ReportStyles.FormatCurrency(_data.TotalIncome, true))
                        .FontSize(10)
                        .Bold()
                        .FontColor(ReportStyles.SecondaryColor);
                });
        });
    }

    private void ComposeExpenseSection(IContainer container)
    {
        container.Column(column =>
        {
            // Section Header
            column.Item()
                .Background(ReportStyles.SectionHeaderBg)
                .Padding(8)
                .Row(row =>
                {
                    row.RelativeItem()
                        .Text("MONEY OUT")
                        .FontSize(11)
                        .Bold()
                        .FontColor(ReportStyles.NegativeColor);
                });

            // Expense Items
            foreach (var item in _data.ExpenseItems)
            {
                column.Item().Element(c => ComposeLineItem(c, item));
            }

            // Total
            column.Item()
                .BorderTop(1)
                .BorderColor(ReportStyles.BorderColor)
                .PaddingTop(4)
                .Padding(8)
                .Row(row =>
                {
                    row.RelativeItem()
                        .Text("Total Money Out")
                        .FontSize(10)
                        .Bold();

                    row.ConstantItem(120)
                        .AlignRight()
                        .Text(ReportStyles.FormatCurrency(_data.TotalExpenses, true))
                        .FontSize(10)
                        .Bold()
                        .FontColor(ReportStyles.NegativeColor);
                });
        });
    }

    private void ComposeSummary(IContainer container)
    {
        container.Column(column =>
        {
            // Zero counts as non-negative, so a net flow of exactly 0 is shown in the same colour
            // as a positive one.
            var netColor = _data.NetCashFlow >= 0 ? ReportStyles.SecondaryColor : ReportStyles.NegativeColor;

            // Net Cash Flow
            column.Item()
                .Background(ReportStyles.HeaderBackground)
                .Padding(10)
                .Row(row =>
                {
                    row.RelativeItem()
                        .Text("Net Cash Flow")
                        .FontSize(10)
                        .Bold();

                    row.ConstantItem(120)
                        .AlignRight()
                        .Text(ReportStyles.FormatCurrency(_data.NetCashFlow, true))
                        .FontSize(12)
                        .Bold()
                        .FontColor(netColor);
                });

            // Ending Balance
            column.Item()
                .Background(ReportStyles.PrimaryColor)
                .Padding(10)
                .Row(row =>
                {
                    row.RelativeItem()
                        .Text("Ending Balance")
                        .FontSize(12)
                        .Bold()
                        .FontColor(Colors.White);

                    row.ConstantItem(120)
                        .AlignRight()
                        .Text(ReportStyles.FormatCurrency(_data.EndingBalance, true))
                        .FontSize(14)
                        .Bold()
                        .FontColor(Colors.White);
                });
        });
    }

    private void ComposeLineItem(IContainer container, ReportLineItem item)
    {
        // Each indent level adds 16 points of left padding on top of the base 8. For example,
        // IndentLevel 2 gives 8 + 32 = 40 points, and level 0 gives just 8.
        var indent = item.IndentLevel * 16;

        container
            .PaddingLeft(8 + indent)
            .PaddingRight(8)
            .PaddingVertical(3)
            .Row(row =>
            {
                row.RelativeItem()
                    .Text(item.Name)
                    .FontSize(10);

                // Only CurrentAmount is shown for each item, formatted the same way as the section
                // totals.
                row.ConstantItem(120)
                    .AlignRight()
                    .Text(ReportStyles.FormatCurrency(item.CurrentAmount, true))
                    .FontSize(10);
            });
    }
}
