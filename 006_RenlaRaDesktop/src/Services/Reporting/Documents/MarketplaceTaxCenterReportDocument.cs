/*
 * Renders a portrait PDF that summarises marketplace tax data as a vertical stack of up to four
 * sections: a 1099-K reconciliation walkdown, a per-platform table, a state-by-platform sales tax
 * table, and Schedule C lines. Title, subtitle and orientation are supplied through overrides of
 * BaseReportDocument, and ComposeContent adds each section only when its part of the data is
 * present. No section computes a total: every amount is read ready-made from the data object and
 * shown through ReportStyles.FormatCurrency. Both tables shade alternate rows.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services.Reporting.Documents;

/// <summary>
/// Marketplace Tax Center summary PDF — portrait, sections composed via Column layout.
/// </summary>
public class MarketplaceTaxCenterReportDocument : BaseReportDocument
{
    private readonly MarketplaceTaxCenterReportData _data;

    public override string Title => _data.Title;

    public override string Subtitle => _data.PeriodLabel;

    public override PageOrientation DefaultOrientation => PageOrientation.Portrait;

    /// <summary>
    /// companyName is passed unchanged to the base constructor. data is stored without a null
    /// check, so a null here only throws later, when Title or ComposeContent first reads it.
    /// </summary>
    public MarketplaceTaxCenterReportDocument(MarketplaceTaxCenterReportData data, string? companyName = null)
        : base(companyName)
    {
        _data = data;
    }

    protected override void ComposeContent(IContainer container)
    {
        container.Column(column =>
        {
            // This puts a 12-point gap between sections. A gap is only added between sections that
            // are actually present.
            column.Spacing(12);

            // Reconciliation is tested for null, but the three lists are tested only by Count.
            // Those lists must therefore be non-null even when they are empty.
            if (_data.Reconciliation != null)
            {
                column.Item().Element(ComposeReconciliation);
            }

            if (_data.PlatformBreakdowns.Count > 0)
            {
                column.Item().Element(ComposePlatformBreakdowns);
            }

            if (_data.SalesTaxByState.Count > 0)
            {
                column.Item().Element(ComposeSalesTax);
            }

            if (_data.ScheduleCLines.Count > 0)
            {
                column.Item().Element(ComposeScheduleC);
            }
        });
    }

    private void ComposeReconciliation(IContainer container)
    {
        // The null-forgiving operator relies on ComposeContent adding this section only after its
        // null check on Reconciliation.
        var rec = _data.Reconciliation!;
        container.Column(column =>
        {
            column.Item().Background(ReportStyles.SectionHeaderBg).Padding(6).Text("1099-K RECONCILIATION")
                .FontSize(11).Bold().FontColor(ReportStyles.PrimaryColor);
            // This empty item, padded only at the top, adds 8 points of space between the header
            // band and the first walkdown row.
            column.Item().PaddingTop(8);

            // The walkdown shows gross sales, then four deductions printed with a leading minus,
            // then Other Adjustments with its own sign. The rows are only displayed here; Net
            // Revenue below is taken from rec, not summed from them.
            ComposeWalkdownRow(column, "Gross Sales", rec.GrossSales, false, ReportStyles.SecondaryColor);
            ComposeWalkdownRow(column, "  Less: Marketplace Fees", rec.MarketplaceFees, true, ReportStyles.NegativeColor);
            ComposeWalkdownRow(column, "  Less: Refunds Issued", rec.RefundsIssued, true, ReportStyles.NegativeColor);
            ComposeWalkdownRow(column, "  Less: Sales Tax Collected by Platform", rec.SalesTaxCollectedByPlatform, true, ReportStyles.NegativeColor);
            ComposeWalkdownRow(column, "  Less: Shipping Reimbursements", rec.ShippingReimbursements, true, ReportStyles.NegativeColor);
            ComposeWalkdownRow(column, "  Other Adjustments", rec.OtherAdjustments, false, ReportStyles.TextPrimary);

            // This empty item draws only its top border, giving a rule between the walkdown and
            // the Net Revenue line.
            column.Item().PaddingVertical(4).BorderTop(1).BorderColor(ReportStyles.BorderColor);

            column.Item().PaddingVertical(4).Row(row =>
            {
                row.RelativeItem(1).Text("Net Revenue").FontSize(12).Bold().FontColor(ReportStyles.TextPrimary);
                row.ConstantItem(120).AlignRight().Text(ReportStyles.FormatCurrency(rec.NetRevenue, true))
                    .FontSize(12).Bold().FontColor(ReportStyles.TextPrimary);
            });

            column.Item().PaddingVertical(2).Row(row =>
            {
                row.RelativeItem(1).Text("Difference Explained").FontSize(9).FontColor(ReportStyles.TextSecondary);
                row.ConstantItem(120).AlignRight().Text(ReportStyles.FormatCurrency(rec.DifferenceExplained, true))
                    .FontSize(9).FontColor(ReportStyles.TextSecondary);
            });

            column.Item().PaddingVertical(2).Row(row =>
            {
                row.RelativeItem(1).Text("Unreconciled Amount").FontSize(9).Bold().FontColor(ReportStyles.TextPrimary);
                // The unreconciled figure is shown in SecondaryColor only when it is exactly 0m.
                // Any other value, whether positive or negative, uses NegativeColor.
                row.ConstantItem(120).AlignRight().Text(ReportStyles.FormatCurrency(rec.UnreconciledAmount, true))
                    .FontSize(9).Bold()
                    .FontColor(rec.UnreconciledAmount == 0m ? ReportStyles.SecondaryColor : ReportStyles.NegativeColor);
            });
        });
    }

    /// <summary>
    /// When showNegative is true, the code prefixes "-" and passes false to FormatCurrency;
    /// otherwise it passes true with no prefix. Deductions therefore arrive as positive magnitudes,
    /// so a fee of 150 is drawn as "-" followed by FormatCurrency(150, false).
    /// </summary>
    private static void ComposeWalkdownRow(ColumnDescriptor column, string label, decimal amount, bool showNegative, string color)
    {
        column.Item().PaddingVertical(2).Row(row =>
        {
            row.RelativeItem(1).Text(label).FontSize(10).FontColor(ReportStyles.TextPrimary);
            var display = showNegative
                ? "-" + ReportStyles.FormatCurrency(amount, false)
                : ReportStyles.FormatCurrency(amount, true);
            // The fixed 120-point amount column matches the width of the Net Revenue and
            // difference rows. That keeps all reconciliation figures right-aligned on the same
            // edge.
            row.ConstantItem(120).AlignRight().Text(display).FontSize(10).FontColor(color);
        });
    }

    private void ComposePlatformBreakdowns(IContainer container)
    {
        container.Column(column =>
        {
            column.Item().Background(ReportStyles.SectionHeaderBg).Padding(6).Text("PLATFORM BREAKDOWN")
                .FontSize(11).Bold().FontColor(ReportStyles.PrimaryColor);

            // The header widths must stay equal to the data rows below: 85, 70, 70, 80 and 85
            // points. The platform name takes the remaining width at relative weight 2, so
            // changing one side alone misaligns the columns.
            column.Item().PaddingTop(4).BorderBottom(1).BorderColor(ReportStyles.BorderColor).PaddingBottom(4).Row(row =>
            {
                row.RelativeItem(2).Text("Platform").FontSize(9).Bold();
                row.ConstantItem(85).AlignRight().Text("Gross 1099-K").FontSize(9).Bold();
                row.ConstantItem(70).AlignRight().Text("Fees").FontSize(9).Bold();
                row.ConstantItem(70).AlignRight().Text("Refunds").FontSize(9).Bold();
                row.ConstantItem(80).AlignRight().Text("Tax Collected").FontSize(9).Bold();
                row.ConstantItem(85).AlignRight().Text("Net Revenue").FontSize(9).Bold();
            });

            // alternate flips after every row. The first row is white, the second uses
            // AlternateRowBg, and so on.
            var alternate = false;
            foreach (var pb in _data.PlatformBreakdowns)
            {
                // AlternateRowBg is a hex string, so it is converted with Color.FromHex, while
                // white comes directly from the Colors palette.
                var bg = alternate ? Color.FromHex(ReportStyles.AlternateRowBg) : Colors.White;
                column.Item().Background(bg).PaddingVertical(3).Row(row =>
                {
                    row.RelativeItem(2).Text(pb.PlatformName).FontSize(10);
                    // Each of the five amount columns reads a stored field of the breakdown. Net
                    // Revenue is not recomputed from gross minus fees, refunds and tax.
                    row.ConstantItem(85).AlignRight().Text(ReportStyles.FormatCurrency(pb.Gross1099K, true))
                        .FontSize(10).FontColor(ReportStyles.SecondaryColor);
                    row.ConstantItem(70).AlignRight().Text(ReportStyles.FormatCurrency(pb.Fees, true))
                        .FontSize(10).FontColor(ReportStyles.NegativeColor);
                    row.ConstantItem(70).AlignRight().Text(ReportStyles.FormatCurrency(pb.Refunds, true))
                        .FontSize(10).FontColor(ReportStyles.NegativeColor);
                    row.ConstantItem(80).AlignRight().Text(ReportStyles.FormatCurrency(pb.TaxCollected, true))
                        .FontSize(10);
                    row.ConstantItem(85).AlignRight().Text(ReportStyles.FormatCurrency(pb.NetRevenue, true))
                        .FontSize(10).Bold();
                });
                alternate = !alternate;
            }
        });
    }

    private void ComposeSalesTax(IContainer container)
    {
        container.Column(column =>
        {
            column.Item().Background(ReportStyles.SectionHeaderBg).Padding(6).Text("SALES TAX BY STATE")
                .FontSize(11).Bold().FontColor(ReportStyles.PrimaryColor);
            // This italic note tells the reader that these sums are collected and remitted by the
            // marketplace and are not the seller's income.
            column.Item().PaddingTop(4).PaddingBottom(4).Text(
                    "Amounts collected and remitted by the marketplace under marketplace facilitator laws. Not your income.")
                .FontSize(9).FontColor(ReportStyles.TextSecondary).Italic();

            column.Item().BorderBottom(1).BorderColor(ReportStyles.BorderColor).PaddingBottom(4).Row(row =>
            {
                row.RelativeItem(2).Text("State").FontSize(9).Bold();
                // The columns are fixed to four named platforms, each read from its own field of
                // the state row. Total comes from TotalTax as given, not from adding the four
                // columns.
                row.ConstantItem(75).AlignRight().Text("Amazon").FontSize(9).Bold();
                row.ConstantItem(75).AlignRight().Text("Shopify").FontSize(9).Bold();
                row.ConstantItem(75).AlignRight().Text("Etsy").FontSize(9).Bold();
                row.ConstantItem(75).AlignRight().Text("eBay").FontSize(9).Bold();
                row.ConstantItem(80).AlignRight().Text("Total").FontSize(9).Bold();
            });

            var alternate = false;
            foreach (var st in _data.SalesTaxByState)
            {
                var bg = alternate ? Color.FromHex(ReportStyles.AlternateRowBg) : Colors.White;
                column.Item().Background(bg).PaddingVertical(3).Row(row =>
                {
                    // A null State is printed as "Unknown" so that the row still appears.
                    row.RelativeItem(2).Text(st.State ?? "Unknown").FontSize(10);
                    row.ConstantItem(75).AlignRight().Text(ReportStyles.FormatCurrency(st.AmazonTax, true)).FontSize(10);
                    row.ConstantItem(75).AlignRight().Text(ReportStyles.FormatCurrency(st.ShopifyTax, true)).FontSize(10);
                    row.ConstantItem(75).AlignRight().Text(ReportStyles.FormatCurrency(st.EtsyTax, true)).FontSize(10);
                    row.ConstantItem(75).AlignRight().Text(ReportStyles.FormatCurrency(st.EBayTax, true)).FontSize(10);
                    row.ConstantItem(80).AlignRight().Text(ReportStyles.FormatCurrency(st.TotalTax, true)).FontSize(10).Bold();
                });
                alternate = !alternate;
            }
        });
    }

    private void ComposeScheduleC(IContainer container)
    {
        container.Column(column =>
        {
            column.Item().Background(ReportStyles.SectionHeaderBg).Padding(6).Text("SCHEDULE C LINES")
                .FontSize(11).Bold().FontColor(ReportStyles.PrimaryColor);
            column.Item().PaddingTop(4).PaddingBottom(4).Text(
                    "This is a guide — verify with your tax professional. Amounts are based on settlement data only.")
                .FontSize(9).FontColor(ReportStyles.TextSecondary).Italic();

            // Schedule C rows have no column header and no alternating shading. Each row shows the
            // line code in an 80-point column, the description in the flexible middle, and the
            // amount right-aligned in 100 points.
            foreach (var line in _data.ScheduleCLines)
            {
                column.Item().PaddingVertical(2).Row(row =>
                {
                    // ScheduleCLine is printed as text exactly as supplied.
                    row.ConstantItem(80).Text(line.ScheduleCLine).FontSize(10).Bold()
                        .FontColor(ReportStyles.PrimaryColor);
                    row.RelativeItem(1).Text(line.Description).FontSize(10);
                    row.ConstantItem(100).AlignRight().Text(ReportStyles.FormatCurrency(line.Amount, true))
                        .FontSize(10);
                });
            }
        });
    }
}
