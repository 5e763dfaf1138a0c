/*
 * Renders a portrait loan summary PDF with QuestPDF from a prepared LoanSummaryReportData object
 * that carries precomputed totals and a list of LoanSummaryItemData rows. The document does no
 * arithmetic of its own: every figure it prints, including the totals, is read straight from that
 * object. ComposeContent stacks a shaded summary band above a table that has a header row, one
 * striped row per loan and a totals row, all read from the data passed to the constructor.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services.Reporting.Documents;

/// <summary>
/// Report data transfer object for loan summary PDF generation.
/// </summary>
public class LoanSummaryReportData
{
    /// <summary>
    /// Used as the report Title unless the caller sets another value.
    /// </summary>
    public string Title { get; init; } = "Loan Summary";
    public decimal TotalDebt { get; init; }
    public decimal TotalMonthlyPayment { get; init; }
    /// <summary>
    /// Printed with F2 followed by a percent sign, so the value must already be in percent units:
    /// 5.1 shows as "5.10%", while 0.051 would show as "0.05%".
    /// </summary>
    public decimal AverageRate { get; init; }
    public decimal TotalInterest { get; init; }
    public decimal TotalPaidDown { get; init; }
    /// <summary>
    /// Starts as an empty list, so with no loans the table shows only its header and totals rows.
    /// </summary>
    public List<LoanSummaryItemData> Loans { get; init; } = new();
}

/// <summary>
/// Individual loan report line item.
/// </summary>
public class LoanSummaryItemData
{
    public string Name { get; init; } = string.Empty;
    public string AccountType { get; init; } = string.Empty;
    public decimal OriginalAmount { get; init; }
    public decimal CurrentBalance { get; init; }
    public decimal InterestRate { get; init; }
    public decimal MonthlyPayment { get; init; }
    /// <summary>
    /// Printed exactly as given, without any formatting.
    /// </summary>
    public string TermDisplay { get; init; } = string.Empty;
    /// <summary>
    /// Printed with F1 and a percent sign, so it is also expected in percent units: 42.37 shows as
    /// "42.4%".
    /// </summary>
    public decimal PayoffProgress { get; init; }
}

/// <summary>
/// QuestPDF document for generating loan summary reports.
/// Includes total debt, per-loan breakdown, and payment progress.
/// </summary>
public class LoanSummaryReportDocument : BaseReportDocument
{
    private readonly LoanSummaryReportData _data;

    public override string Title => _data.Title;
    /// <summary>
    /// DateTime.Today is read each time Subtitle is read, so the date is the day the report is
    /// rendered, not the day the data was built.
    /// </summary>
    public override string Subtitle => $"As of {ReportStyles.FormatDate(DateTime.Today)}";
    public override PageOrientation DefaultOrientation => PageOrientation.Portrait;

    public LoanSummaryReportDocument(LoanSummaryReportData data, string? companyName = null)
        : base(companyName)
    {
        // The reference is stored without a null check and is read later, when the content is
        // composed.
        _data = data;
    }

    protected override void ComposeContent(IContainer container)
    {
        container.Column(column =>
        {
            // Puts a 12-point gap between the summary band and the loan table.
            column.Spacing(12);

            // --- Summary Section ---
            column.Item().Element(ComposeSummary);

            // --- Loan Breakdown Table ---
            column.Item().Element(ComposeLoanTable);
        });
    }

    private void ComposeSummary(IContainer container)
    {
        container
            .Background(ReportStyles.HeaderBackground)
            .Padding(12)
            .Row(row =>
            {
                // The three cells are relative items of equal weight, so they split the band width
                // evenly.
                row.RelativeItem(1).Column(col =>
                {
                    col.Item().Text("Total Debt").FontSize(9).FontColor(ReportStyles.TextSecondary);
                    col.Item().Text(ReportStyles.FormatCurrency(_data.TotalDebt, true))
                        .FontSize(11).Bold().FontColor(ReportStyles.PrimaryColor);
                });

                row.RelativeItem(1).Column(col =>
                {
                    col.Item().Text("Monthly Payments").FontSize(9).FontColor(ReportStyles.TextSecondary);
                    col.Item().Text(ReportStyles.FormatCurrency(_data.TotalMonthlyPayment, true))
                        .FontSize(11).Bold().FontColor(ReportStyles.PrimaryColor);
                });

                row.RelativeItem(1).Column(col =>
                {
                    col.Item().Text("Avg Interest Rate").FontSize(9).FontColor(ReportStyles.TextSecondary);
                    col.Item().Text($"{_data.AverageRate:F2}%")
                        .FontSize(11).Bold().FontColor(ReportStyles.PrimaryColor);
                });
            });
    }

    private void ComposeLoanTable(IContainer container)
    {
        container.Column(column =>
        {
            // Header row
            column.Item()
                .Background(ReportStyles.SectionHeaderBg)
                .Padding(6)
                .Row(row =>
                {
                    // The six fixed columns take 425 points in total (90+90+50+80+60+55), and the
                    // two relative columns share what is left 2:1. The loan rows and the totals
                    // row repeat these exact widths so the columns line up; a width changed here
                    // must be changed in all three rows.
                    row.RelativeItem(2).Text("Loan Name").FontSize(9).Bold().FontColor(ReportStyles.PrimaryColor);
                    row.RelativeItem(1).Text("Type").FontSize(9).Bold().FontColor(ReportStyles.PrimaryColor);
                    row.ConstantItem(90).AlignRight().Text("Original").FontSize(9).Bold().FontColor(ReportStyles.PrimaryColor);
                    row.ConstantItem(90).AlignRight().Text("Current Bal").FontSize(9).Bold().FontColor(ReportStyles.PrimaryColor);
                    row.ConstantItem(50).AlignRight().Text("Rate").FontSize(9).Bold().FontColor(ReportStyles.PrimaryColor);
                    row.ConstantItem(80).AlignRight().Text("Payment").FontSize(9).Bold().FontColor(ReportStyles.PrimaryColor);
                    row.ConstantItem(60).AlignRight().Text("Term").FontSize(9).Bold().FontColor(ReportStyles.PrimaryColor);
                    row.ConstantItem(55).AlignRight().Text("Progress").FontSize(9).Bold().FontColor(ReportStyles.PrimaryColor);
                });

            // Loan rows
            var i = 0;
            foreach (var loan in _data.Loans)
            {
                // Stripes the rows by index: the first loan (i = 0) gets a white background, the
                // second gets AlternateRowBg, and so on.
                var bg = i % 2 == 1 ? ReportStyles.AlternateRowBg : Colors.White.ToString();
                // The row lambda captures the foreach variable, which C# scopes per iteration, so
                // each row prints its own loan.
                column.Item()
                    .Background(bg)
                    .PaddingVertical(4)
                    .PaddingHorizontal(6)
                    .Row(row =>
                    {
                        row.RelativeItem(2).Text(loan.Name).FontSize(10);
                        row.RelativeItem(1).Text(loan.AccountType).FontSize(10).FontColor(ReportStyles.TextSecondary);
                        row.ConstantItem(90).AlignRight().Text(ReportStyles.FormatCurrency(loan.OriginalAmount, true)).FontSize(10);
                        row.ConstantItem(90).AlignRight().Text(ReportStyles.FormatCurrency(loan.CurrentBalance, true)).FontSize(10);
                        row.ConstantItem(50).AlignRight().Text($"{loan.InterestRate:F2}%").FontSize(10);
                        row.ConstantItem(80).AlignRight().Text(ReportStyles.FormatCurrency(loan.MonthlyPayment, true)).FontSize(10);
                        row.ConstantItem(60).AlignRight().Text(loan.TermDisplay).FontSize(10);
                        row.ConstantItem(55).AlignRight().Text($"{loan.PayoffProgress:F1}%").FontSize(10).FontColor(ReportStyles.SecondaryColor);
                    });
                // The index is incremented after the row is added, which is why the first row gets
                // the white background.
                i++;
            }

            // Footer totals
            column.Item()
                .BorderTop(2).BorderColor(ReportStyles.PrimaryColor)
                .PaddingTop(6)
                .Background(ReportStyles.HeaderBackground)
                .Padding(6)
                .Row(row =>
                {
                    // Empty text cells hold the Type, Original, Term and Progress positions so the
                    // eight cells match the header widths; those columns have no total.
                    row.RelativeItem(2).Text("TOTALS").FontSize(10).Bold();
                    row.RelativeItem(1).Text("").FontSize(10);
                    row.ConstantItem(90).AlignRight().Text("").FontSize(10);
                    // The total sits under Current Bal and comes from TotalDebt in the data, not
                    // from a sum of the rows, so it matches the rows only if the caller computed
                    // it that way.
                    row.ConstantItem(90).AlignRight().Text(ReportStyles.FormatCurrency(_data.TotalDebt, true)).FontSize(10).Bold();
                    row.ConstantItem(50).AlignRight().Text($"{_data.AverageRate:F2}%").FontSize(10).Bold();
                    row.ConstantItem(80).AlignRight().Text(ReportStyles.FormatCurrency(_data.TotalMonthlyPayment, true)).FontSize(10).Bold();
                    row.ConstantItem(60).Text("").FontSize(10);
                    row.ConstantItem(55).Text("").FontSize(10);
                });
        });
    }
}
