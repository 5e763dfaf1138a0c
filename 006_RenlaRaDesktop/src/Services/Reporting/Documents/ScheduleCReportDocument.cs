using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services.Reporting.Documents;

/// <summary>
/// Document generator for the IRS Schedule C report structure (P&L Attachment)
/// </summary>
public class ScheduleCReportDocument : BaseReportDocument
{
    /// <summary>
    /// Every compose method reads from this one instance, which the constructor stores as given.
    /// </summary>
    private readonly ScheduleCReportData _data;

    /// <summary>
    /// For a TaxYear of 2023 this yields "Schedule C - Tax Year 2023".
    /// </summary>
    public override string Title => $"Schedule C - Tax Year {_data.TaxYear}";
    public override string Subtitle => ReportStyles.FormatDateRange(_data.StartDate, _data.EndDate);
    public override PageOrientation DefaultOrientation => PageOrientation.Portrait;

    /// <summary>
    /// companyName defaults to null and is handed unchanged to the base class.
    /// </summary>
    public ScheduleCReportDocument(ScheduleCReportData data, string? companyName = null)
        : base(companyName)
    {
        _data = data;
    }

    protected override void ComposeContent(IContainer container)
    {
        container.Column(column =>
        {
            // Sets a 12-point gap between each stacked section below.
            column.Spacing(12);

            // Tax Year Header
            column.Item().AlignCenter().Text($"Tax Year {_data.TaxYear}")
                .FontSize(14)
                .Bold()
                .FontColor(ReportStyles.PrimaryColor);

            // Part I: Gross Income
            column.Item().Element(ComposeIncomeSection);

            // Part II: Expenses
            column.Item().Element(ComposeExpensesSection);

            // Part V: Other Expenses detail
            if (_data.OtherExpenses.Any())
            {
                // The Part V section is added only when OtherExpenses has at least one entry, so
                // an empty list leaves it out entirely.
                column.Item().Element(ComposeOtherExpensesSection);
            }

            // Summary
            column.Item().Element(ComposeSummary);
        });
    }

    private void ComposeIncomeSection(IContainer container)
    {
        container.Column(column =>
        {
            // Section Header
            column.Item().Background(ReportStyles.SectionHeaderBg).Padding(8).Row(row =>
            {
                row.RelativeItem().Text("Part I — Gross Income")
                    .FontSize(11)
                    .Bold()
                    .FontColor(ReportStyles.PrimaryColor);
            });

            // Header row
            column.Item().BorderBottom(1).BorderColor(ReportStyles.BorderColor).PaddingVertical(4).Row(row =>
            {
                // These 50 / flexible / 100 column widths match the row layout in
                // ComposeScheduleCLine, so the headers line up with the amounts beneath them.
                row.ConstantItem(50).Text("Line").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                row.RelativeItem().Text("Description").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                row.ConstantItem(100).AlignRight().Text("Amount").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
            });

            // Income lines
            foreach (var line in _data.IncomeLines)
            {
                // If IncomeLines is empty, only the header row and the total row appear.
                column.Item().Element(c => ComposeScheduleCLine(c, line));
            }

            // Gross Income Total
            column.Item()
                .BorderTop(2).BorderColor(ReportStyles.PrimaryColor)
                .PaddingTop(6)
                .Background(ReportStyles.HeaderBackground)
                .Padding(6)
                .Row(row =>
                {
                    // The line label "7" is fixed text, and the amount comes from
                    // _data.GrossIncome rather than from a sum of the rows above.
                    row.ConstantItem(50).Text("7").Bold().FontSize(10);
                    row.RelativeItem().Text("Gross Income").Bold().FontSize(10);
                    row.ConstantItem(100).AlignRight()
                        .Text(ReportStyles.FormatCurrency(_data.GrossIncome)).Bold().FontSize(10);
                });
        });
    }

    private void ComposeExpensesSection(IContainer container)
    {
        container.Column(column =>
        {
            // Section Header
            column.Item().Background(ReportStyles.SectionHeaderBg).Padding(8).Row(row =>
            {
                row.RelativeItem().Text("Part II — Expenses")
                    .FontSize(11)
                    .Bold()
                    .FontColor(ReportStyles.PrimaryColor);
            });

            // Header row
            column.Item().BorderBottom(1).BorderColor(ReportStyles.BorderColor).PaddingVertical(4).Row(row =>
            {
                row.ConstantItem(50).Text("Line").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                row.RelativeItem().Text("Description").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                row.ConstantItem(100).AlignRight().Text("Amount").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
            });

            // Expense lines
            foreach (var line in _data.ExpenseLines)
            {
                column.Item().Element(c => ComposeScheduleCLine(c, line));
            }

            // Total Expenses
            column.Item()
                .BorderTop(2).BorderColor(ReportStyles.PrimaryColor)
                .PaddingTop(6)
                .Background(ReportStyles.HeaderBackground)
                .Padding(6)
                .Row(row =>
                {
                    // As with Part I, "28" is fixed and the figure is _data.TotalExpenses, not a
                    // total of the listed expense rows.
                    row.ConstantItem(50).Text("28").Bold().FontSize(10);
                    row.RelativeItem().Text("Total Expenses").Bold().FontSize(10);
                    row.ConstantItem(100).AlignRight()
                        .Text(ReportStyles.FormatCurrency(_data.TotalExpenses)).Bold().FontSize(10);
                });
        });
    }

    private void ComposeOtherExpensesSection(IContainer container)
    {
        container.Column(column =>
        {
            // Section Header
            column.Item().Background(ReportStyles.SectionHeaderBg).Padding(8).Row(row =>
            {
                row.RelativeItem().Text("Part V — Other Expenses (Line 48 Detail)")
                    .FontSize(11)
                    .Bold()
                    .FontColor(ReportStyles.PrimaryColor);
            });

            column.Item().BorderBottom(1).BorderColor(ReportStyles.BorderColor).PaddingVertical(4).Row(row =>
            {
                // This table has no line-number column, so the description takes all width left
                // after the 100-point amount column.
                row.RelativeItem(2).Text("Description").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                row.ConstantItem(100).AlignRight().Text("Amount").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
            });

            // The total is built in the same loop that draws the rows, so it equals the sum of the
            // amounts shown. For example, 120.50 and 79.50 give 200.00. An empty list would print
            // 0 here, but ComposeContent skips the section in that case.
            decimal otherTotal = 0;
            foreach (var expense in _data.OtherExpenses)
            {
                otherTotal += expense.Amount;
                column.Item().PaddingVertical(3).Row(row =>
                {
                    // The 12-point left indent sets each description in from the column header.
                    row.RelativeItem(2).PaddingLeft(12).Text(expense.Description).FontSize(10);
                    row.ConstantItem(100).AlignRight().Text(ReportStyles.FormatCurrency(expense.Amount)).FontSize(10);
                });
            }

            // Other Expenses Total
            column.Item().BorderTop(1).BorderColor(ReportStyles.BorderColor).PaddingTop(4).Row(row =>
            {
                row.RelativeItem(2).PaddingLeft(12).Text("Total Other Expenses").Bold().FontSize(10);
                row.ConstantItem(100).AlignRight().Text(ReportStyles.FormatCurrency(otherTotal)).Bold().FontSize(10);
            });
        });
    }

    private void ComposeSummary(IContainer container)
    {
        container.Background(ReportStyles.PrimaryColor).Padding(12).Column(column =>
        {
            column.Item().Row(row =>
            {
                // The white text relies on the PrimaryColor background set on the container above.
                row.ConstantItem(50).Text("31").Bold().FontSize(12).FontColor(Colors.White);
                row.RelativeItem().Text("Net Profit (or Loss)").Bold().FontSize(12).FontColor(Colors.White);
                // The amount column is 120 points wide instead of 100 to fit the larger 14-point
                // figure.
                row.ConstantItem(120).AlignRight().Text(text =>
                {
                    var netProfitStr = ReportStyles.FormatCurrency(_data.NetProfit);
                    text.Span(netProfitStr).Bold().FontSize(14).FontColor(Colors.White);
                });
            });

            column.Item().PaddingTop(4).Text(text =>
            {
                // A net profit of exactly zero takes the taxable-income wording, because only
                // negative values reach the loss message.
                if (_data.NetProfit >= 0)
                {
                    text.Span("This amount represents taxable business income to report on Form 1040.")
                        .FontSize(9).FontColor(Colors.White.WithAlpha(200));
                }
                else
                {
                    text.Span("This loss may be deductible on Form 1040. Consult tax professional for limitations.")
                        .FontSize(9).FontColor(Colors.White.WithAlpha(200));
                }
            });
        });
    }

    private void ComposeScheduleCLine(IContainer container, ScheduleCLineData line)
    {
        // Shading depends on the parity of the line number, not on the row's position. "10" is
        // shaded and "9" is not. A label that does not parse as an integer, such as "27a", fails
        // TryParse and stays transparent. Two adjacent even-numbered lines are therefore both
        // shaded.
        var bgColor = int.TryParse(line.LineNumber, out var num) && num % 2 == 0
            ? Color.FromHex(ReportStyles.AlternateRowBg)
            : Colors.Transparent;

        container.Background(bgColor).PaddingVertical(3).PaddingHorizontal(4).Row(row =>
        {
            row.ConstantItem(50).Text(line.LineNumber).FontSize(10).FontColor(ReportStyles.TextSecondary);
            row.RelativeItem().Text(line.Description).FontSize(10);
            // The text is built through a span so its color can be changed conditionally after
            // formatting.
            row.ConstantItem(100).AlignRight().Text(text =>
            {
                var span = text.Span(ReportStyles.FormatCurrency(line.Amount)).FontSize(10);
                // Only amounts below zero switch to NegativeColor; zero and positive amounts keep
                // the default color.
                if (line.Amount < 0)
                    span.FontColor(ReportStyles.NegativeColor);
            });
        });
    }
}
