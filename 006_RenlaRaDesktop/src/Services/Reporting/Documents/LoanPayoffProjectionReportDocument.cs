/*
 * Renders the payoff projection report with QuestPDF on a portrait page, with the shared base
 * document handling page layout while this class supplies the title, subtitle and body.
 * ComposeContent stacks three sections, each read from the stored LoanPayoffProjectionReportData:
 * loan details, a current-versus-accelerated comparison and a savings panel. Values are printed as
 * given; the only arithmetic is the accelerated monthly payment, current plus extra. Currency goes
 * through ReportStyles.FormatCurrency, colours come from ReportStyles, and accelerated figures are
 * tinted with SecondaryColor.
 */
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services.Reporting.Documents;

public class LoanPayoffProjectionReportDocument : BaseReportDocument
{
    /// <summary>
    /// Set once in the constructor and read by Title, Subtitle and every compose method.
    /// </summary>
    private readonly LoanPayoffProjectionReportData _data;

    public override string Title => _data.Title;
    public override string Subtitle => _data.LoanName;
    public override PageOrientation DefaultOrientation => PageOrientation.Portrait;

    /// <summary>
    /// companyName is passed straight to the base constructor; data is stored without a null check,
    /// so a null would throw as soon as Title or any section reads it.
    /// </summary>
    public LoanPayoffProjectionReportDocument(
        LoanPayoffProjectionReportData data,
        string? companyName = null)
        : base(companyName)
    {
        _data = data;
    }

    protected override void ComposeContent(IContainer container)
    {
        container.Column(column =>
        {
            // Puts 12 units of vertical space between the three sections, which are composed in
            // the order listed.
            column.Spacing(12);

            column.Item().Element(ComposeLoanDetails);
            column.Item().Element(ComposeComparisonTable);
            column.Item().Element(ComposeSavings);
        });
    }

    private void ComposeLoanDetails(IContainer container)
    {
        container.Column(column =>
        {
            column.Item().Background(ReportStyles.SectionHeaderBg)
                .Padding(8).Text("LOAN DETAILS")
                .FontSize(11).Bold().FontColor(ReportStyles.PrimaryColor);

            // Two equal-width columns separated by a fixed 24-unit gap; each label/value line
            // reserves a fixed 120-wide, right-aligned slot for the value.
            column.Item().Padding(8).Row(row =>
            {
                row.RelativeItem().Column(col =>
                {
                    col.Item().PaddingBottom(6).Row(r =>
                    {
                        r.RelativeItem().Text("Loan Name").FontSize(10).FontColor(ReportStyles.TextSecondary);
                        r.ConstantItem(120).AlignRight().Text(_data.LoanName).FontSize(10).Bold();
                    });
                    col.Item().PaddingBottom(6).Row(r =>
                    {
                        r.RelativeItem().Text("Current Balance").FontSize(10).FontColor(ReportStyles.TextSecondary);
                        r.ConstantItem(120).AlignRight().Text(ReportStyles.FormatCurrency(_data.CurrentBalance)).FontSize(10).Bold();
                    });
                });

                row.ConstantItem(24);

                row.RelativeItem().Column(col =>
                {
                    col.Item().PaddingBottom(6).Row(r =>
                    {
                        r.RelativeItem().Text("Interest Rate").FontSize(10).FontColor(ReportStyles.TextSecondary);
                        // F2 keeps two decimals and then appends %, so a stored 6.5 prints as
                        // "6.50%"; the rate is treated as already a percentage, not a fraction.
                        r.ConstantItem(120).AlignRight().Text($"{_data.InterestRate:F2}%").FontSize(10).Bold();
                    });
                    col.Item().PaddingBottom(6).Row(r =>
                    {
                        r.RelativeItem().Text("Current Payment").FontSize(10).FontColor(ReportStyles.TextSecondary);
                        r.ConstantItem(120).AlignRight().Text(ReportStyles.FormatCurrency(_data.CurrentPayment)).FontSize(10).Bold();
                    });
                });
            });

            // The extra-payment line appears only when ExtraPayment is positive; zero or negative
            // omits it, yet the comparison table still adds ExtraPayment to the accelerated
            // payment.
            if (_data.ExtraPayment > 0)
            {
                column.Item().PaddingHorizontal(8).PaddingBottom(4).Row(r =>
                {
                    r.RelativeItem().Text("Extra Monthly Payment").FontSize(10).FontColor(ReportStyles.TextSecondary);
                    r.ConstantItem(120).AlignRight().Text(ReportStyles.FormatCurrency(_data.ExtraPayment)).FontSize(10).Bold().FontColor(ReportStyles.SecondaryColor);
                });
            }
        });
    }

    private void ComposeComparisonTable(IContainer container)
    {
        container.Column(column =>
        {
            column.Item().Background(ReportStyles.SectionHeaderBg)
                .Padding(8).Text("PAYOFF COMPARISON")
                .FontSize(11).Bold().FontColor(ReportStyles.PrimaryColor);

            column.Item().Padding(8).Row(row =>
            {
                // Empty text fills the wide label column so the header labels line up with the
                // value rows below, which use the same 2-relative, 150, 150 split.
                row.RelativeItem(2).Text("").FontSize(9);
                row.ConstantItem(150).AlignRight().Text("Current Plan").FontSize(9).Bold().FontColor(ReportStyles.PrimaryColor);
                row.ConstantItem(150).AlignRight().Text("Accelerated Plan").FontSize(9).Bold().FontColor(ReportStyles.SecondaryColor);
            });

            column.Item().PaddingHorizontal(8).PaddingVertical(4).Row(row =>
            {
                row.RelativeItem(2).Text("Payoff Date").FontSize(10);
                row.ConstantItem(150).AlignRight().Text(_data.CurrentPayoffDate).FontSize(10);
                row.ConstantItem(150).AlignRight().Text(_data.AcceleratedPayoffDate).FontSize(10).FontColor(ReportStyles.SecondaryColor);
            });

            // Only this middle row gets the alternate background, which stripes the three data
            // rows.
            column.Item().Background(ReportStyles.AlternateRowBg).PaddingHorizontal(8).PaddingVertical(4).Row(row =>
            {
                row.RelativeItem(2).Text("Total Interest").FontSize(10);
                row.ConstantItem(150).AlignRight().Text(ReportStyles.FormatCurrency(_data.CurrentTotalInterest)).FontSize(10);
                row.ConstantItem(150).AlignRight().Text(ReportStyles.FormatCurrency(_data.AcceleratedTotalInterest)).FontSize(10).FontColor(ReportStyles.SecondaryColor);
            });

            column.Item().PaddingHorizontal(8).PaddingVertical(4).Row(row =>
            {
                row.RelativeItem(2).Text("Monthly Payment").FontSize(10);
                row.ConstantItem(150).AlignRight().Text(ReportStyles.FormatCurrency(_data.CurrentPayment)).FontSize(10);
                // The accelerated payment is derived here; for example, CurrentPayment 1500 with
                // ExtraPayment 200 shows the FormatCurrency form of 1700.
                row.ConstantItem(150).AlignRight().Text(ReportStyles.FormatCurrency(_data.CurrentPayment + _data.ExtraPayment)).FontSize(10).FontColor(ReportStyles.SecondaryColor);
            });
        });
    }

    private void ComposeSavings(IContainer container)
    {
        // Shows InterestSaved and MonthsSaved as supplied; they are not recomputed from the
        // comparison figures above.
        container.Background(ReportStyles.HeaderBackground).Padding(16).Column(col =>
        {
            col.Item().AlignCenter().Text("POTENTIAL SAVINGS")
                .FontSize(11).Bold().FontColor(ReportStyles.PrimaryColor);

            col.Item().PaddingTop(12).Row(row =>
            {
                row.RelativeItem().AlignCenter().Column(c =>
                {
                    c.Item().AlignCenter().Text("Interest Saved").FontSize(9).FontColor(ReportStyles.TextSecondary);
                    c.Item().AlignCenter().PaddingTop(4).Text(ReportStyles.FormatCurrency(_data.InterestSaved)).FontSize(18).Bold().FontColor(ReportStyles.SecondaryColor);
                });

                row.RelativeItem().AlignCenter().Column(c =>
                {
                    c.Item().AlignCenter().Text("Months Saved").FontSize(9).FontColor(ReportStyles.TextSecondary);
                    // MonthsSaved is printed with a fixed " months" suffix, so 14 renders as "14
                    // months".
                    c.Item().AlignCenter().PaddingTop(4).Text($"{_data.MonthsSaved} months").FontSize(18).Bold().FontColor(ReportStyles.SecondaryColor);
                });
            });
        });
    }
}
