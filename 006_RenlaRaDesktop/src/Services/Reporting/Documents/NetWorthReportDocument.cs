/*
 * Builds a portrait net worth PDF with QuestPDF from a prepared NetWorthReportData snapshot.
 * ComposeContent stacks three parts in a column with 12-point gaps: a coloured summary band, an
 * assets section and a liabilities section. Each section draws a header row holding its total,
 * then one row per breakdown entry through the shared ComposeLineItem. The data is kept for the
 * document's lifetime and only read, so totals appear exactly as supplied and are not recomputed
 * from the line items.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services.Reporting.Documents;

/// <summary>
/// Net Worth report - assets, liabilities, and net worth.
/// </summary>
public class NetWorthReportDocument : BaseReportDocument
{
    private readonly NetWorthReportData _data;

    public NetWorthReportDocument(NetWorthReportData data, string? companyName = null)
        : base(companyName)
    {
        _data = data;
    }

    public override string Title => _data.Title;
    /// <summary>
    /// The subtitle is built from AsOfDate run through ReportStyles.FormatDate, so the date format
    /// follows the shared report styles.
    /// </summary>
    public override string Subtitle => $"As of {ReportStyles.FormatDate(_data.AsOfDate)}";
    public override PageOrientation DefaultOrientation => PageOrientation.Portrait;

    protected override void ComposeContent(IContainer container)
    {
        container.Column(column =>
        {
            column.Spacing(12);

            // Net worth summary
            column.Item().Element(ComposeNetWorthSummary);

            // Assets section
            column.Item().Element(ComposeAssetsSection);

            // Liabilities section
            column.Item().Element(ComposeLiabilitiesSection);
        });
    }

    private void ComposeNetWorthSummary(IContainer container)
    {
        // The summary band sets white text on the primary colour; the label is drawn at alpha 200
        // so it reads as secondary to the amount.
        container.Background(ReportStyles.PrimaryColor).Padding(16).Column(col =>
        {
            col.Item().AlignCenter().Text("Current Net Worth").FontSize(9).FontColor(Colors.White.WithAlpha(200));
            col.Item().AlignCenter().PaddingTop(4).Text(ReportStyles.FormatCurrency(_data.CurrentNetWorth))
                .Bold().FontSize(24).FontColor(Colors.White);

            // The change badge is left out entirely when ChangeAmount is exactly zero, so an
            // unchanged net worth shows only the headline figure.
            if (_data.ChangeAmount != 0)
            {
                col.Item().AlignCenter().PaddingTop(8).Row(row =>
                {
                    row.AutoItem().Background(Colors.White.WithAlpha(50)).Padding(4).PaddingHorizontal(8)
                        .Text(text =>
                        {
                            // Only non-negative amounts get a "+" here, so any minus sign for a
                            // drop must come from FormatCurrency. For example, a change of 1500
                            // shows "+" before the formatted 1500, followed by the formatted
                            // ChangePercent in brackets.
                            var sign = _data.ChangeAmount >= 0 ? "+" : "";
                            text.Span($"{sign}{ReportStyles.FormatCurrency(_data.ChangeAmount)} ({ReportStyles.FormatPercent(_data.ChangePercent)})")
                                .FontSize(9).FontColor(Colors.White);
                        });
                });
            }
        });
    }

    private void ComposeAssetsSection(IContainer container)
    {
        container.Column(column =>
        {
            column.Item().Background(ReportStyles.SectionHeaderBg).Padding(8).Row(row =>
            {
                row.RelativeItem().Text("ASSETS").Bold().FontSize(11).FontColor(ReportStyles.SecondaryColor);
                // The 120-point fixed column matches the amount column in ComposeLineItem, so
                // section totals line up with the item amounts beneath them.
                row.ConstantItem(120).AlignRight().Text(ReportStyles.FormatCurrency(_data.TotalAssets))
                    .Bold().FontSize(11).FontColor(ReportStyles.SecondaryColor);
            });

            // Each breakdown entry adds one row; an empty list leaves the section with only its
            // header and total.
            foreach (var item in _data.AssetBreakdown)
            {
                column.Item().Element(c => ComposeLineItem(c, item));
            }
        });
    }

    private void ComposeLiabilitiesSection(IContainer container)
    {
        container.Column(column =>
        {
            column.Item().Background(ReportStyles.SectionHeaderBg).Padding(8).Row(row =>
            {
                // Liabilities use NegativeColor for the heading and total, while assets use
                // SecondaryColor.
                row.RelativeItem().Text("LIABILITIES").Bold().FontSize(11).FontColor(ReportStyles.NegativeColor);
                row.ConstantItem(120).AlignRight().Text(ReportStyles.FormatCurrency(_data.TotalLiabilities))
                    .Bold().FontSize(11).FontColor(ReportStyles.NegativeColor);
            });

            foreach (var item in _data.LiabilityBreakdown)
            {
                column.Item().Element(c => ComposeLineItem(c, item));
            }
        });
    }

    /// <summary>
    /// Both sections use this method. The name takes the remaining width, and the amount is
    /// right-aligned in the same 120-point column as the section header.
    /// </summary>
    private void ComposeLineItem(IContainer container, ReportLineItem item)
    {
        container.PaddingHorizontal(8).PaddingVertical(4).Row(row =>
        {
            row.RelativeItem().Text(item.Name).FontSize(10);
            row.ConstantItem(120).AlignRight().Text(ReportStyles.FormatCurrency(item.CurrentAmount)).FontSize(10);
        });
    }
}
