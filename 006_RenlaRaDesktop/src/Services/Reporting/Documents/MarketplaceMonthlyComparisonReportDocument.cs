/*
 * Renders a landscape PDF comparing marketplace figures month by month, using QuestPDF's fluent
 * layout on top of BaseReportDocument. The three plain data classes at the end carry the input: an
 * optional year-to-date block and a list of monthly rows, whose nullable deltas are typed through
 * the Delta alias for nullable decimal. ComposeContent stacks up to two sections, the year-to-date
 * summary band and the monthly table, and adds each only when its data is present. The static
 * helpers turn a delta into signed text and a colour, falling back to a dash and the muted text
 * colour when the delta is null.
 */
using Delta = System.Nullable<decimal>;

using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using System.Collections.Generic;

namespace RenlaRa.Desktop.Services.Reporting.Documents;

/// <summary>
/// The report data is captured once in the constructor, and every compose method reads from that
/// single instance.
/// </summary>
public class MarketplaceMonthlyComparisonReportDocument : BaseReportDocument
{
    private readonly MarketplaceMonthlyComparisonReportData _data;

    /// <summary>
    /// The title is fixed, while the subtitle shows the caller's period label, which is an empty
    /// string when PeriodLabel was left unset.
    /// </summary>
    public override string Title => "Monthly Comparison";
    public override string Subtitle => _data.PeriodLabel;
    /// <summary>
    /// Landscape is the default; the monthly table's twelve fixed-width columns add up to 663
    /// points.
    /// </summary>
    public override PageOrientation DefaultOrientation => PageOrientation.Landscape;

    /// <summary>
    /// The optional company name goes straight to the base class, and the data object is stored as
    /// given.
    /// </summary>
    public MarketplaceMonthlyComparisonReportDocument(MarketplaceMonthlyComparisonReportData data, string? companyName = null)
        : base(companyName)
    {
        _data = data;
    }

    /// <summary>
    /// Sections sit 12 points apart and are added only when they have content, so with no
    /// year-to-date block and no months the column is empty.
    /// </summary>
    protected override void ComposeContent(IContainer container)
    {
        container.Column(column =>
        {
            column.Spacing(12);

            if (_data.YearToDate != null)
            {
                column.Item().Element(ComposeYtdSummary);
            }

            if (_data.Months.Count > 0)
            {
                column.Item().Element(ComposeMonthlyTable);
            }
        });
    }

    /// <summary>
    /// Relies on ComposeContent having checked YearToDate for null; if it is null, the first field
    /// read throws.
    /// </summary>
    private void ComposeYtdSummary(IContainer container)
    {
        var ytd = _data.YearToDate!;

        container
            .Background(ReportStyles.HeaderBackground)
            .Padding(10)
            .Column(col =>
            {
                col.Item().PaddingBottom(6)
                    .Text("YEAR-TO-DATE SUMMARY")
                    .FontSize(11).Bold().FontColor(ReportStyles.PrimaryColor);

                // Eight equal-width cells, each a small caption over a large bold value; the cost
                // figures use the negative colour and net profit keeps the default colour.
                col.Item().Row(row =>
                {
                    row.RelativeItem().Column(c =>
                    {
                        c.Item().Text("GROSS SALES")
                            .FontSize(9).FontColor(ReportStyles.TextSecondary);
                        c.Item().Text(ReportStyles.FormatCurrency(ytd.GrossSales, true))
                            .FontSize(14).Bold().FontColor(ReportStyles.SecondaryColor);
                    });

                    row.RelativeItem().Column(c =>
                    {
                        c.Item().Text("TOTAL FEES")
                            .FontSize(9).FontColor(ReportStyles.TextSecondary);
                        c.Item().Text(ReportStyles.FormatCurrency(ytd.TotalFees, true))
                            .FontSize(14).Bold().FontColor(ReportStyles.NegativeColor);
                    });

                    row.RelativeItem().Column(c =>
                    {
                        c.Item().Text("REFUNDS")
                            .FontSize(9).FontColor(ReportStyles.TextSecondary);
                        c.Item().Text(ReportStyles.FormatCurrency(ytd.Refunds, true))
                            .FontSize(14).Bold().FontColor(ReportStyles.NegativeColor);
                    });

                    row.RelativeItem().Column(c =>
                    {
                        c.Item().Text("SHIPPING")
                            .FontSize(9).FontColor(ReportStyles.TextSecondary);
                        c.Item().Text(ReportStyles.FormatCurrency(ytd.ShippingCosts, true))
                            .FontSize(14).Bold().FontColor(ReportStyles.NegativeColor);
                    });

                    row.RelativeItem().Column(c =>
                    {
                        c.Item().Text("NET PROFIT")
                            .FontSize(9).FontColor(ReportStyles.TextSecondary);
                        c.Item().Text(ReportStyles.FormatCurrency(ytd.NetProfit, true))
                            .FontSize(14).Bold();
                    });

                    row.RelativeItem().Column(c =>
                    {
                        c.Item().Text("MARGIN")
                            .FontSize(9).FontColor(ReportStyles.TextSecondary);
                        // The margin is printed as stored, with one decimal and a literal percent
                        // sign, so 23.456 appears as 23.5%; it is not multiplied by 100.
                        c.Item().Text($"{ytd.MarginPercent:F1}%")
                            .FontSize(14).Bold().FontColor(ReportStyles.PrimaryColor);
                    });

                    row.RelativeItem().Column(c =>
                    {
                        c.Item().Text("ORDERS")
                            .FontSize(9).FontColor(ReportStyles.TextSecondary);
                        // N0 drops decimals and adds the current culture's group separators, so
                        // 12345 appears as 12,345 under an English culture.
                        c.Item().Text(ytd.OrderCount.ToString("N0"))
                            .FontSize(14).Bold();
                    });

                    row.RelativeItem().Column(c =>
                    {
                        c.Item().Text("SETTLEMENTS")
                            .FontSize(9).FontColor(ReportStyles.TextSecondary);
                        c.Item().Text(ytd.SettlementCount.ToString("N0"))
                            .FontSize(14).Bold();
                    });
                });
            });
    }

    private void ComposeMonthlyTable(IContainer container)
    {
        container.Column(column =>
        {
            column.Item().Background(ReportStyles.SectionHeaderBg).Padding(6)
                .Text("MONTHLY COMPARISON")
                .FontSize(11).Bold().FontColor(ReportStyles.PrimaryColor);

            // Table header row
            column.Item().PaddingTop(4).BorderBottom(1).BorderColor(ReportStyles.BorderColor).PaddingBottom(4)
                .Row(row =>
                {
                    // Each header width must equal the ConstantItem width at the same position in
                    // the data rows below, or labels and values drift apart; the two MoM columns
                    // belong to Gross and Net Profit respectively.
                    row.ConstantItem(55).Text("Month").FontSize(9).Bold();
                    row.ConstantItem(68).AlignRight().Text("Gross").FontSize(9).Bold();
                    row.ConstantItem(48).AlignRight().Text("MoM").FontSize(9).Bold();
                    row.ConstantItem(65).AlignRight().Text("Fees").FontSize(9).Bold();
                    row.ConstantItem(58).AlignRight().Text("Refunds").FontSize(9).Bold();
                    row.ConstantItem(60).AlignRight().Text("Shipping").FontSize(9).Bold();
                    row.ConstantItem(68).AlignRight().Text("Net Profit").FontSize(9).Bold();
                    row.ConstantItem(48).AlignRight().Text("MoM").FontSize(9).Bold();
                    row.ConstantItem(45).AlignRight().Text("Mrgn").FontSize(9).Bold();
                    row.ConstantItem(45).AlignRight().Text("Delta").FontSize(9).Bold();
                    row.ConstantItem(48).AlignRight().Text("Orders").FontSize(9).Bold();
                    row.ConstantItem(55).AlignRight().Text("Settl.").FontSize(9).Bold();
                });

            // Alternating rows
            bool alternate = false;
            // The flag flips after every row, so the first month is on white, the second on
            // AlternateRowBg, and so on; months appear in list order with no sorting here.
            foreach (var month in _data.Months)
            {
                var bg = alternate ? Color.FromHex(ReportStyles.AlternateRowBg) : Colors.White;

                column.Item().Background(bg).PaddingVertical(3)
                    .Row(row =>
                    {
                        row.ConstantItem(55).Text(month.Label).FontSize(10).Bold();
                        row.ConstantItem(68).AlignRight().Text(ReportStyles.FormatCurrency(month.GrossSales, true)).FontSize(10);
                        row.ConstantItem(48).AlignRight().Text(FormatDeltaPercent(month.GrossSalesDeltaPercent))
                            .FontSize(9).FontColor(GetDeltaColor(month.GrossSalesDeltaPercent));
                        row.ConstantItem(65).AlignRight().Text(ReportStyles.FormatCurrency(month.TotalFees, true)).FontSize(10).FontColor(ReportStyles.NegativeColor);
                        row.ConstantItem(58).AlignRight().Text(ReportStyles.FormatCurrency(month.Refunds, true)).FontSize(10).FontColor(ReportStyles.NegativeColor);
                        row.ConstantItem(60).AlignRight().Text(ReportStyles.FormatCurrency(month.ShippingCosts, true)).FontSize(10).FontColor(ReportStyles.NegativeColor);
                        row.ConstantItem(68).AlignRight().Text(ReportStyles.FormatCurrency(month.NetProfit, true)).FontSize(10).Bold();
                        row.ConstantItem(48).AlignRight().Text(FormatDeltaPercent(month.NetProfitDeltaPercent))
                            .FontSize(9).FontColor(GetDeltaColor(month.NetProfitDeltaPercent));
                        row.ConstantItem(45).AlignRight().Text($"{month.MarginPercent:F1}%").FontSize(10);
                        // The margin delta goes through FormatDeltaPoints, which labels it pp
                        // instead of %.
                        row.ConstantItem(45).AlignRight().Text(FormatDeltaPoints(month.MarginDelta))
                            .FontSize(9).FontColor(GetDeltaColor(month.MarginDelta));
                        row.ConstantItem(48).AlignRight().Text(month.OrderCount.ToString("N0")).FontSize(10);
                        row.ConstantItem(55).AlignRight().Text(month.SettlementCount.ToString("N0")).FontSize(10);
                    });

                alternate = !alternate;
            }
        });
    }

    /// <summary>
    /// Null yields an em dash; otherwise one decimal with an explicit plus for positive values, so
    /// 12.34 gives +12.3%, -5 gives -5.0% with the minus from the number format, and 0 gives 0.0%
    /// with no sign.
    /// </summary>
    private static string FormatDeltaPercent(Delta delta)
    {
        if (!delta.HasValue)
        {
            return "—";
        }

        var sign = delta.Value > 0 ? "+" : "";
        return $"{sign}{delta.Value:F1}%";
    }

    /// <summary>
    /// Follows the same rules as FormatDeltaPercent with a pp suffix, so 1.24 gives +1.2pp.
    /// </summary>
    private static string FormatDeltaPoints(Delta delta)
    {
        if (!delta.HasValue)
        {
            return "—";
        }

        var sign = delta.Value > 0 ? "+" : "";
        return $"{sign}{delta.Value:F1}pp";
    }

    /// <summary>
    /// Zero shares the secondary colour with positive deltas and only strictly negative values get
    /// the negative colour, so a zero delta shows no plus sign yet is coloured like a gain; null
    /// gets the muted text colour.
    /// </summary>
    private static string GetDeltaColor(Delta delta)
    {
        if (!delta.HasValue)
        {
            return ReportStyles.TextSecondary;
        }

        return delta.Value >= 0 ? ReportStyles.SecondaryColor : ReportStyles.NegativeColor;
    }
}

/// <summary>
/// Months defaults to an empty list, so leaving it unset skips the table instead of failing.
/// </summary>
public class MarketplaceMonthlyComparisonReportData
{
    public string PeriodLabel { get; init; } = string.Empty;
    /// <summary>
    /// Null omits the year-to-date band entirely.
    /// </summary>
    public MarketplaceMonthlyComparisonYtdData? YearToDate { get; init; }
    public List<MarketplaceMonthlyComparisonRowData> Months { get; init; } = [];
}

/// <summary>
/// Totals shown in the summary band are displayed as given; nothing here is recomputed from the
/// monthly rows.
/// </summary>
public class MarketplaceMonthlyComparisonYtdData
{
    public decimal GrossSales { get; init; }
    public decimal TotalFees { get; init; }
    public decimal Refunds { get; init; }
    public decimal ShippingCosts { get; init; }
    public decimal NetProfit { get; init; }
    public decimal MarginPercent { get; init; }
    public int OrderCount { get; init; }
    public int SettlementCount { get; init; }
}

/// <summary>
/// One table row; any of the three Delta fields may be null, which renders as a dash in the muted
/// colour.
/// </summary>
public class MarketplaceMonthlyComparisonRowData
{
    public string Label { get; init; } = string.Empty;
    public decimal GrossSales { get; init; }
    public decimal TotalFees { get; init; }
    public decimal Refunds { get; init; }
    public decimal ShippingCosts { get; init; }
    public decimal NetProfit { get; init; }
    public decimal MarginPercent { get; init; }
    public int OrderCount { get; init; }
    public int SettlementCount { get; init; }
    public Delta GrossSalesDeltaPercent { get; init; }
    public Delta NetProfitDeltaPercent { get; init; }
    public Delta MarginDelta { get; init; }
}
