/*
 * Renders a portrait PDF report for one loan with QuestPDF, drawing every figure from a
 * LoanDetailPdfData snapshot passed to the constructor. ComposeContent stacks the sections top to
 * bottom in a single column. Each section is a private compose method that only reads the stored
 * data. Some sections are left out when the data says they don't apply: HELOC details, mortgage
 * escrow history, an empty annual summary or an empty payment history. The mortgage flag also adds
 * or removes rows and table columns inside sections, so a table's header, body and totals rows
 * must be changed together or the columns will stop lining up.
 */
using RenlaRa.Desktop.Services.Reporting;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services.Reporting.Documents;

/// <summary>
/// A BaseReportDocument subclass whose only state is the loan data plus the company name handed to
/// the base constructor; the Title, Subtitle and DefaultOrientation overrides supply the values
/// specific to this report.
/// </summary>
public class LoanDetailReportDocument : BaseReportDocument
{
    /// <summary>
    /// Source of every value the report prints; the compose methods read it and never assign to it.
    /// </summary>
    private readonly LoanDetailPdfData _data;

    // Color constants
    private const string AccentBlue = "#1565c0";
    /// <summary>
    /// Green marks paid-down figures: the equity card, the progress bar fill and the principal
    /// columns of the payment history.
    /// </summary>
    private const string AccentGreen = "#2e7d32";
    /// <summary>
    /// Red is used only for the outstanding balance card header and its amount.
    /// </summary>
    private const string AccentRed = "#c62828";
    /// <summary>
    /// Amber marks interest: the rate card header and the interest columns of the payment history.
    /// </summary>
    private const string AccentAmber = "#f57f17";
    private const string LightBlueBg = "#e3f2fd";

    public override string Title => _data.Title;
    /// <summary>
    /// The expression runs on every read, so the date shown is the day the subtitle is fetched, not
    /// the day the document was constructed.
    /// </summary>
    public override string Subtitle => $"As of {ReportStyles.FormatDate(DateTime.Today)}";
    public override PageOrientation DefaultOrientation => PageOrientation.Portrait;

    /// <summary>
    /// Stores the data reference as given; companyName defaults to null and is passed straight to
    /// the base constructor.
    /// </summary>
    public LoanDetailReportDocument(LoanDetailPdfData data, string? companyName = null)
        : base(companyName)
    {
        _data = data;
    }

    /// <summary>
    /// Sections always appear in this order, 12 points apart. Escrow history needs both the
    /// mortgage flag and at least one period. The annual summary and payment history are skipped
    /// when their lists are empty, so their header and totals rows never print over an empty table.
    /// </summary>
    protected override void ComposeContent(IContainer container)
    {
        container.Column(column =>
        {
            column.Spacing(12);

            // Summary Cards
            column.Item().Element(ComposeSummaryCards);

            // Payoff Progress Bar
            column.Item().Element(ComposeProgressBar);

            // Loan Details
            column.Item().Element(ComposeLoanDetails);

            // HELOC Details (conditional)
            if (_data.IsHeloc)
                column.Item().Element(ComposeHelocDetails);

            // Payment Breakdown
            column.Item().Element(ComposePaymentBreakdown);

            // Payoff Summary
            column.Item().Element(ComposePayoffProgress);

            // Escrow / Rate History (Mortgage only)
            if (_data.IsMortgage && _data.EscrowHistory.Count > 0)
                column.Item().Element(ComposeEscrowHistory);

            // Annual Interest Summary
            if (_data.AnnualSummary.Count > 0)
                column.Item().Element(ComposeAnnualSummary);

            // Payment History
            if (_data.PaymentHistory.Count > 0)
                column.Item().Element(ComposePaymentHistory);
        });
    }

    /// <summary>
    /// Four cards of equal width (each a RelativeItem with the default weight), each with a colored
    /// label strip above a large value and a small caption.
    /// </summary>
    private void ComposeSummaryCards(IContainer container)
    {
        container.Row(row =>
        {
            row.Spacing(8);

            // Balance
            row.RelativeItem().Border(1).BorderColor(ReportStyles.BorderColor).Column(col =>
            {
                col.Item().Background(AccentRed).Padding(4).Text("Outstanding Balance")
                    .FontColor(Colors.White.ToString()).FontSize(7);
                col.Item().Padding(8).Column(inner =>
                {
                    inner.Item().Text(ReportStyles.FormatCurrency(_data.CurrentBalance)).Bold().FontSize(14)
                        .FontColor(AccentRed);
                    inner.Item().Text($"of {ReportStyles.FormatCurrency(_data.OriginalAmount)} original").FontSize(7)
                        .FontColor(ReportStyles.TextSecondary);
                });
            });

            // Equity
            row.RelativeItem().Border(1).BorderColor(ReportStyles.BorderColor).Column(col =>
            {
                col.Item().Background(AccentGreen).Padding(4).Text("Equity")
                    .FontColor(Colors.White.ToString()).FontSize(7);
                col.Item().Padding(8).Column(inner =>
                {
                    inner.Item().Text(ReportStyles.FormatCurrency(_data.Equity)).Bold().FontSize(14)
                        .FontColor(AccentGreen);
                    // The one-decimal format rounds, so a PayoffProgress of 37.46 prints as "37.5%
                    // paid off"; the progress bar below uses the same value and format.
                    inner.Item().Text($"{_data.PayoffProgress:F1}% paid off").FontSize(7)
                        .FontColor(ReportStyles.TextSecondary);
                });
            });

            // Monthly Payment
            row.RelativeItem().Border(1).BorderColor(ReportStyles.BorderColor).Column(col =>
            {
                col.Item().Background(AccentBlue).Padding(4).Text("Monthly Payment")
                    .FontColor(Colors.White.ToString()).FontSize(7);
                col.Item().Padding(8).Column(inner =>
                {
                    // The large figure is the full monthly total, while the P&I-only amount
                    // appears in the payment breakdown section.
                    inner.Item().Text(ReportStyles.FormatCurrency(_data.TotalMonthlyPayment)).Bold().FontSize(14)
                        .FontColor(ReportStyles.PrimaryColor);
                    inner.Item().Text($"{_data.RemainingPayments} payments left").FontSize(7)
                        .FontColor(ReportStyles.TextSecondary);
                });
            });

            // Interest Rate
            row.RelativeItem().Border(1).BorderColor(ReportStyles.BorderColor).Column(col =>
            {
                col.Item().Background(AccentAmber).Padding(4).Text("Interest Rate")
                    .FontColor(Colors.White.ToString()).FontSize(7);
                col.Item().Padding(8).Column(inner =>
                {
                    // Three decimals keep rates such as 6.125 exact; 6.5 prints as "6.500%".
                    inner.Item().Text($"{_data.InterestRate:F3}%").Bold().FontSize(14)
                        .FontColor(ReportStyles.PrimaryColor);
                    inner.Item().Text(_data.InterestType).FontSize(7)
                        .FontColor(ReportStyles.TextSecondary);
                });
            });
        });
    }

    /// <summary>
    /// A label row with the percentage, then a 10-point-high bar whose green fill and grey
    /// remainder are sized by relative weights.
    /// </summary>
    private void ComposeProgressBar(IContainer container)
    {
        container.Column(column =>
        {
            column.Item().Row(row =>
            {
                row.RelativeItem().Text("Payoff Progress").FontSize(9).FontColor(ReportStyles.TextSecondary);
                row.ConstantItem(60).AlignRight().Text($"{_data.PayoffProgress:F1}%").Bold().FontSize(9).FontColor(AccentGreen);
            });
            column.Item().PaddingTop(4).Height(10).Background(ReportStyles.AlternateRowBg).Row(row =>
            {
                // Clamping to 0..100 keeps the remainder weight from going negative and the fill
                // from overflowing when the stored progress is out of range.
                var filled = Math.Max(0, Math.Min(100, (float)_data.PayoffProgress));
                // The guards leave out a zero-width segment: at 0% only the grey remainder is
                // drawn, at 100% only the green fill.
                if (filled > 0)
                    row.RelativeItem((int)(filled * 10)).Background(AccentGreen);
                if (filled < 100)
                    row.RelativeItem((int)((100 - filled) * 10)).Background(ReportStyles.AlternateRowBg);
            });
        });
    }

    /// <summary>
    /// Two columns with a fixed 20-point gap. The left holds descriptive text, the right holds
    /// amounts and dates aligned right. Optional values that are missing print as an em dash.
    /// </summary>
    private void ComposeLoanDetails(IContainer container)
    {
        container.Column(column =>
        {
            column.Item().PaddingBottom(4).Text("Loan Details").SectionHeader();
            column.Item().PaddingBottom(8).BorderBottom(1).BorderColor(ReportStyles.BorderColor).Row(row =>
            {
                row.RelativeItem().Column(left =>
                {
                    DetailRow(left, "Lender", _data.LenderName);
                    DetailRow(left, "Loan #", _data.LoanNumber ?? "—");
                    if (_data.IsMortgage)
                        DetailRow(left, "Property", _data.PropertyAddress ?? "—");
                    DetailRow(left, "Interest Type", _data.InterestType);
                    DetailRow(left, "Term", _data.TermDisplay);
                    DetailRow(left, "Payment Frequency", _data.PaymentFrequency);
                });
                row.ConstantItem(20);
                row.RelativeItem().Column(right =>
                {
                    if (_data.IsMortgage)
                    {
                        DetailRow(right, "Purchase Price", _data.PurchasePrice.HasValue ? ReportStyles.FormatCurrency(_data.PurchasePrice.Value) : "—", true);
                        DetailRow(right, "Down Payment", _data.DownPayment.HasValue ? ReportStyles.FormatCurrency(_data.DownPayment.Value) : "—", true);
                        // Closing costs use zero rather than null as "absent", so financed costs
                        // of exactly 0 print as a dash.
                        DetailRow(right, "Closing Costs", _data.ClosingCostsFinanced != 0 ? ReportStyles.FormatCurrency(_data.ClosingCostsFinanced) : "—", true);
                    }
                    DetailRow(right, "Original Amount", ReportStyles.FormatCurrency(_data.OriginalAmount), true);
                    DetailRow(right, "Loan Start Date", _data.LoanStartDate.HasValue ? _data.LoanStartDate.Value.ToString("MMM d, yyyy") : "—", true);
                    // Both dates are nullable and use the same "MMM d, yyyy" pattern as the HELOC
                    // draw period end.
                    DetailRow(right, "Maturity Date", _data.MaturityDate.HasValue ? _data.MaturityDate.Value.ToString("MMM d, yyyy") : "—", true);
                });
            });
        });
    }

    /// <summary>
    /// Shown only when IsHeloc is set. It repeats the current balance beside the credit limit so
    /// the available credit can be read in one place.
    /// </summary>
    private void ComposeHelocDetails(IContainer container)
    {
        container.Column(column =>
        {
            column.Item().PaddingBottom(4).Text("HELOC Details").SectionHeader();
            column.Item().PaddingBottom(8).BorderBottom(1).BorderColor(ReportStyles.BorderColor).Row(row =>
            {
                row.RelativeItem().Column(left =>
                {
                    DetailRow(left, "Credit Limit", _data.CreditLimit.HasValue ? ReportStyles.FormatCurrency(_data.CreditLimit.Value) : "—");
                    DetailRow(left, "Draw Period End", _data.DrawPeriodEndDate.HasValue ? _data.DrawPeriodEndDate.Value.ToString("MMM d, yyyy") : "—");
                });
                row.ConstantItem(20);
                row.RelativeItem().Column(right =>
                {
                    DetailRow(right, "Current Balance", ReportStyles.FormatCurrency(_data.CurrentBalance), true);
                    // Available credit is printed only for a positive limit and is the limit minus
                    // the balance: a 50,000 limit with a 12,500 balance gives 37,500. The result
                    // is not clamped, so a balance above the limit prints a negative amount.
                    if (_data.CreditLimit.HasValue && _data.CreditLimit.Value > 0)
                    {
                        var available = _data.CreditLimit.Value - _data.CurrentBalance;
                        DetailRow(right, "Available Credit", ReportStyles.FormatCurrency(available), true);
                    }
                });
            });
        });
    }

    /// <summary>
    /// Shared by the detail sections: a fixed 140-point label column in secondary color, then the
    /// bold value filling the remaining width, right-aligned when alignRight is true.
    /// </summary>
    private static void DetailRow(ColumnDescriptor column, string label, string value, bool alignRight = false)
    {
        column.Item().PaddingVertical(2).Row(row =>
        {
            row.ConstantItem(140).Text(label).FontSize(10).FontColor(ReportStyles.TextSecondary);
            // The container is chosen before Text is called, so both branches share the one
            // styling call that follows.
            var textDesc = (alignRight
                ? row.RelativeItem().AlignRight()
                : row.RelativeItem()).Text(value);
            textDesc.FontSize(10).Bold();
        });
    }

    /// <summary>
    /// Lists the parts of the monthly payment; the total row is taken from TotalMonthlyPayment
    /// rather than summed from the rows above it.
    /// </summary>
    private void ComposePaymentBreakdown(IContainer container)
    {
        container.Column(column =>
        {
            column.Item().PaddingBottom(4).Text("Payment Breakdown").SectionHeader();
            column.Item().PaddingBottom(8).BorderBottom(1).BorderColor(ReportStyles.BorderColor).Column(inner =>
            {
                inner.Item().SummaryRow("P&I Payment", _data.PaymentAmount);
                if (_data.IsMortgage)
                {
                    // A null escrow amount prints as zero. The PMI row needs both the mortgage
                    // flag and HasPmi, and a null PMI amount also prints as zero.
                    inner.Item().SummaryRow("Escrow (Taxes & Insurance)", _data.EscrowAmount ?? 0);
                    if (_data.HasPmi)
                        inner.Item().SummaryRow("PMI", _data.PmiAmount ?? 0);
                }
                inner.Item().SummaryRow("Total Monthly Payment", _data.TotalMonthlyPayment, true, true);
            });
        });
    }

    /// <summary>
    /// Paid-to-date totals come straight from the data, escrow only for mortgages. They are
    /// followed by the life-of-loan interest estimate and the remaining payment count.
    /// </summary>
    private void ComposePayoffProgress(IContainer container)
    {
        container.Column(column =>
        {
            column.Item().PaddingBottom(4).Text("Payoff Summary").SectionHeader();
            column.Item().PaddingBottom(8).BorderBottom(1).BorderColor(ReportStyles.BorderColor).Column(inner =>
            {
                inner.Item().SummaryRow("Current Balance", _data.CurrentBalance);
                inner.Item().SummaryRow("Total Principal Paid", _data.TotalPrincipalPaid);
                inner.Item().SummaryRow("Total Interest Paid", _data.TotalInterestPaid);
                if (_data.IsMortgage)
                    inner.Item().SummaryRow("Total Escrow Paid", _data.TotalEscrowPaid);
                inner.Item().SummaryRow("Total Paid to Date", _data.TotalPaid, true, true);
                inner.Item().PaddingTop(4);
                inner.Item().SummaryRow("Estimated Total Interest (Life of Loan)", _data.TotalInterestEstimated);
                inner.Item().Row(row =>
                {
                    // Built inline with the same 4-point padding and a 120-point value column, so
                    // the integer count prints through ToString instead of going through
                    // SummaryRow.
                    row.RelativeItem().Padding(4).AlignLeft().Text("Remaining Payments").FontSize(10);
                    row.ConstantItem(120).Padding(4).AlignRight().Text(_data.RemainingPayments.ToString()).Bold().FontSize(10);
                });
            });
        });
    }

    /// <summary>
    /// A five-column table of rate and escrow periods. The header widths (80, 100, 60, 100) must
    /// match the body row widths below or the columns will drift apart.
    /// </summary>
    private void ComposeEscrowHistory(IContainer container)
    {
        container.Column(column =>
        {
            column.Item().PaddingBottom(4).Text("Escrow / Rate History").SectionHeader();

            column.Item().Background(ReportStyles.SectionHeaderBg).Padding(6).Row(row =>
            {
                row.RelativeItem().Text("Effective Date").Bold().FontSize(9).FontColor(ReportStyles.PrimaryColor);
                row.ConstantItem(80).AlignRight().Text("Interest Rate").Bold().FontSize(9).FontColor(ReportStyles.PrimaryColor);
                row.ConstantItem(100).AlignRight().Text("Monthly Escrow").Bold().FontSize(9).FontColor(ReportStyles.PrimaryColor);
                row.ConstantItem(60).AlignRight().Text("Term").Bold().FontSize(9).FontColor(ReportStyles.PrimaryColor);
                row.ConstantItem(100).AlignRight().Text("Balance").Bold().FontSize(9).FontColor(ReportStyles.PrimaryColor);
            });

            for (var i = 0; i < _data.EscrowHistory.Count; i++)
            {
                var period = _data.EscrowHistory[i];
                // Striping by index: even rows are white and odd rows use the alternate
                // background, so the first data row is always white.
                var bg = i % 2 == 1 ? ReportStyles.AlternateRowBg : Colors.White.ToString();

                column.Item().Background(bg).PaddingVertical(4).PaddingHorizontal(6).Row(row =>
                {
                    row.RelativeItem().Text(period.EffectiveDate.ToString("MMM d, yyyy")).FontSize(10);
                    row.ConstantItem(80).AlignRight().Text($"{period.InterestRate:F3}%").FontSize(10);
                    row.ConstantItem(100).AlignRight().Text(ReportStyles.FormatCurrency(period.MonthlyEscrow)).FontSize(10);
                    // A null term prints a dash; 360 prints as "360mo". A null balance likewise
                    // prints a dash.
                    row.ConstantItem(60).AlignRight().Text(period.TermMonths.HasValue ? $"{period.TermMonths}mo" : "—").FontSize(10);
                    row.ConstantItem(100).AlignRight().Text(period.Balance.HasValue ? ReportStyles.FormatCurrency(period.Balance.Value) : "—").FontSize(10);
                });
            }
        });
    }

    /// <summary>
    /// showEscrow is read once and used by the header, every body row and the totals row, so all
    /// three always have the same number of columns.
    /// </summary>
    private void ComposeAnnualSummary(IContainer container)
    {
        var showEscrow = _data.IsMortgage;

        container.Column(column =>
        {
            column.Item().PaddingBottom(4).Text("Annual Interest Summary").SectionHeader();

            column.Item().Background(ReportStyles.SectionHeaderBg).Padding(6).Row(row =>
            {
                row.ConstantItem(50).Text("Year").Bold().FontSize(9).FontColor(ReportStyles.PrimaryColor);
                row.ConstantItem(55).AlignRight().Text("Pmts").Bold().FontSize(9).FontColor(ReportStyles.PrimaryColor);
                row.RelativeItem().AlignRight().Text("Interest").Bold().FontSize(9).FontColor(ReportStyles.PrimaryColor);
                row.RelativeItem().AlignRight().Text("Principal").Bold().FontSize(9).FontColor(ReportStyles.PrimaryColor);
                if (showEscrow)
                    row.RelativeItem().AlignRight().Text("Escrow").Bold().FontSize(9).FontColor(ReportStyles.PrimaryColor);
                row.RelativeItem().AlignRight().Text("Total Paid").Bold().FontSize(9).FontColor(ReportStyles.PrimaryColor);
                row.RelativeItem().AlignRight().Text("End Balance").Bold().FontSize(9).FontColor(ReportStyles.PrimaryColor);
            });

            for (var i = 0; i < _data.AnnualSummary.Count; i++)
            {
                var year = _data.AnnualSummary[i];
                // Same even-white, odd-alternate striping as the other tables.
                var bg = i % 2 == 1 ? ReportStyles.AlternateRowBg : Colors.White.ToString();

                column.Item().Background(bg).PaddingVertical(4).PaddingHorizontal(6).Row(row =>
                {
                    row.ConstantItem(50).Text(year.Year.ToString()).FontSize(10);
                    row.ConstantItem(55).AlignRight().Text(year.PaymentCount.ToString()).FontSize(10);
                    row.RelativeItem().AlignRight().Text(ReportStyles.FormatCurrency(year.TotalInterestPaid)).FontSize(10);
                    row.RelativeItem().AlignRight().Text(ReportStyles.FormatCurrency(year.TotalPrincipalPaid)).FontSize(10);
                    if (showEscrow)
                        row.RelativeItem().AlignRight().Text(ReportStyles.FormatCurrency(year.TotalEscrowPaid)).FontSize(10);
                    row.RelativeItem().AlignRight().Text(ReportStyles.FormatCurrency(year.TotalPayments)).FontSize(10);
                    row.RelativeItem().AlignRight().Text(ReportStyles.FormatCurrency(year.EndingBalance)).FontSize(10);
                });
            }

            // Totals
            column.Item().BorderTop(2f).BorderColor(ReportStyles.PrimaryColor).PaddingTop(6).Background(ReportStyles.HeaderBackground).Padding(6).Row(row =>
            {
                // Only the payment count is summed from the yearly rows. The money totals come
                // from the loan-wide totals in the data, so they match the rows only if the data
                // keeps them consistent.
                row.ConstantItem(50).Text("TOTALS").Bold().FontSize(10);
                row.ConstantItem(55).AlignRight().Text(_data.AnnualSummary.Sum(a => a.PaymentCount).ToString()).Bold().FontSize(10);
                row.RelativeItem().AlignRight().Text(ReportStyles.FormatCurrency(_data.TotalInterestPaid)).Bold().FontSize(10);
                row.RelativeItem().AlignRight().Text(ReportStyles.FormatCurrency(_data.TotalPrincipalPaid)).Bold().FontSize(10);
                if (showEscrow)
                    row.RelativeItem().AlignRight().Text(ReportStyles.FormatCurrency(_data.TotalEscrowPaid)).Bold().FontSize(10);
                row.RelativeItem().AlignRight().Text(ReportStyles.FormatCurrency(_data.TotalPaid)).Bold().FontSize(10);
                // The blank cell fills the End Balance column so the totals row keeps the header's
                // column count.
                row.RelativeItem().AlignRight().Text("").FontSize(10);
            });
        });
    }

    /// <summary>
    /// Lists every payment with its split into principal, interest and, for mortgages, escrow. The
    /// title shows the row count and a totals row sits at the bottom.
    /// </summary>
    private void ComposePaymentHistory(IContainer container)
    {
        var showEscrow = _data.IsMortgage;

        container.Column(column =>
        {
            column.Item().PaddingBottom(4).Text($"Payment History ({_data.PaymentHistory.Count} payments)").SectionHeader();

            column.Item().Background(ReportStyles.SectionHeaderBg).Padding(6).Row(row =>
            {
                row.ConstantItem(70).Text("Date").Bold().FontSize(9).FontColor(ReportStyles.PrimaryColor);
                // Description is the only flexible column (weight 2); all the others have fixed
                // widths, so long descriptions wrap rather than pushing amounts out of line.
                row.RelativeItem(2).Text("Description").Bold().FontSize(9).FontColor(ReportStyles.PrimaryColor);
                row.ConstantItem(70).AlignRight().Text("Total").Bold().FontSize(9).FontColor(ReportStyles.PrimaryColor);
                row.ConstantItem(70).AlignRight().Text("Principal").Bold().FontSize(9).FontColor(ReportStyles.PrimaryColor);
                row.ConstantItem(70).AlignRight().Text("Interest").Bold().FontSize(9).FontColor(ReportStyles.PrimaryColor);
                if (showEscrow)
                    row.ConstantItem(70).AlignRight().Text("Escrow").Bold().FontSize(9).FontColor(ReportStyles.PrimaryColor);
                row.ConstantItem(80).AlignRight().Text("Balance").Bold().FontSize(9).FontColor(ReportStyles.PrimaryColor);
            });

            for (var i = 0; i < _data.PaymentHistory.Count; i++)
            {
                var payment = _data.PaymentHistory[i];
                var bg = i % 2 == 1 ? ReportStyles.AlternateRowBg : Colors.White.ToString();

                column.Item().Background(bg).PaddingVertical(3).PaddingHorizontal(6).Row(row =>
                {
                    // The short "MM/dd/yy" pattern keeps the date inside the fixed 70-point
                    // column.
                    row.ConstantItem(70).Text(payment.Date.ToString("MM/dd/yy")).FontSize(10);
                    row.RelativeItem(2).Text(payment.Description).FontSize(10);
                    row.ConstantItem(70).AlignRight().Text(ReportStyles.FormatCurrency(payment.TotalAmount)).FontSize(10);
                    // Principal is green and interest amber, matching the colors of the totals row
                    // below.
                    row.ConstantItem(70).AlignRight().Text(ReportStyles.FormatCurrency(payment.PrincipalPortion)).FontSize(10).FontColor(AccentGreen);
                    row.ConstantItem(70).AlignRight().Text(ReportStyles.FormatCurrency(payment.InterestPortion)).FontSize(10).FontColor(AccentAmber);
                    if (showEscrow)
                        row.ConstantItem(70).AlignRight().Text(ReportStyles.FormatCurrency(payment.EscrowPortion)).FontSize(10);
                    row.ConstantItem(80).AlignRight().Text(ReportStyles.FormatCurrency(payment.RunningBalance)).FontSize(10);
                });
            }

            // Payment totals row
            column.Item().BorderTop(2f).BorderColor(ReportStyles.PrimaryColor).PaddingTop(4).Background(ReportStyles.HeaderBackground).Padding(6).Row(row =>
            {
                // Blank cells under Date and Balance keep the totals in line with their header
                // columns.
                row.ConstantItem(70).Text("").FontSize(10);
                row.RelativeItem(2).Text("TOTALS").Bold().FontSize(10);
                // These totals are the loan-wide figures from the data, not sums of the listed
                // payments, the same source the annual summary totals use.
                row.ConstantItem(70).AlignRight().Text(ReportStyles.FormatCurrency(_data.TotalPaid)).Bold().FontSize(10);
                row.ConstantItem(70).AlignRight().Text(ReportStyles.FormatCurrency(_data.TotalPrincipalPaid)).Bold().FontSize(10).FontColor(AccentGreen);
                row.ConstantItem(70).AlignRight().Text(ReportStyles.FormatCurrency(_data.TotalInterestPaid)).Bold().FontSize(10).FontColor(AccentAmber);
                if (showEscrow)
                    row.ConstantItem(70).AlignRight().Text(ReportStyles.FormatCurrency(_data.TotalEscrowPaid)).Bold().FontSize(10);
                row.ConstantItem(80).AlignRight().Text("").FontSize(10);
            });
        });
    }
}
