using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services.Reporting;

/// <summary>
/// Reusable PDF report components built on QuestPDF Fluent API.
/// Each method adds a visual element to any report's PDF output.
/// </summary>
public static class ReportComponentExtensions
{
    /// <summary>
    /// Adds a styled report section with a header and a bottom-bordered content area.
    /// </summary>
    public static void ReportSection(this IContainer container, string title, Action<IContainer> content)
    {
        container.Column(column =>
        {
            column.Item().PaddingBottom(4).Text(title).SectionHeader();
            // The bottom border closes off each section under its content, and the padding keeps
            // the content clear of that line.
            column.Item()
                .BorderBottom(1).BorderColor(Color.FromHex(ReportStyles.BorderColor))
                .PaddingBottom(8)
                .Element(content);
        });
    }

    /// <summary>
    /// Adds a compact summary row with label and currency amount.
    /// </summary>
    public static void SummaryRow(this IContainer container, string label, decimal amount, bool isBold = false, bool isTotal = false)
    {
        container.Row(row =>
        {
            // The total row shades both cells alike; other rows stay transparent.
            var bgColor = isTotal ? Color.FromHex(ReportStyles.HeaderBackground) : Colors.Transparent;
            row.RelativeItem().Background(bgColor)
                .Padding(4)
                .AlignLeft()
                .Text(text =>
                {
                    var span = text.Span(label).FontSize(10);
                    if (isBold) span.Bold();
                });
            // The fixed 120pt amount column keeps amounts aligned from one row to the next, while
            // the label takes whatever width is left.
            row.ConstantItem(120).Background(bgColor)
                .Padding(4)
                .AlignRight()
                .Text(text =>
                {
                    var span = text.Span(ReportStyles.FormatCurrency(amount)).FontSize(10);
                    if (isBold) span.Bold();
                    // Negative amounts are coloured as well as formatted, so they stand out at a
                    // glance.
                    if (amount < 0) span.FontColor(ReportStyles.NegativeColor);
                });
        });
    }

    /// <summary>
    /// Adds a summary row with current amount, comparison amount, and change percentage.
    /// Used in Comparison Report KPI section.
    /// </summary>
    public static void SummaryRowWithComparison(this IContainer container, string label,
        decimal currentAmount, decimal? comparisonAmount, decimal? changePercent,
        bool isBold = false, bool isTotal = false)
    {
        // Column widths here (flexible label, 100, 100, 70) must stay the same on every row of a
        // comparison section, or the columns stop lining up.
        container.Row(row =>
        {
            var bgColor = isTotal ? Color.FromHex(ReportStyles.HeaderBackground) : Colors.Transparent;
            // Label
            row.RelativeItem().Background(bgColor)
                .Padding(4)
                .AlignLeft()
                .Text(text =>
                {
                    var span = text.Span(label).FontSize(10);
                    if (isBold) span.Bold();
                });

            // Current amount
            row.ConstantItem(100).Background(bgColor)
                .Padding(4)
                .AlignRight()
                .Text(text =>
                {
                    var span = text.Span(ReportStyles.FormatCurrency(currentAmount)).FontSize(10);
                    if (isBold) span.Bold();
                    if (currentAmount < 0) span.FontColor(ReportStyles.NegativeColor);
                });

            // Comparison amount
            row.ConstantItem(100).Background(bgColor)
                .Padding(4)
                .AlignRight()
                .Text(text =>
                {
                    // A missing comparison value shows a muted dash rather than zero, so "no data"
                    // stays distinct from a zero amount.
                    if (comparisonAmount.HasValue)
                    {
                        var span = text.Span(ReportStyles.FormatCurrency(comparisonAmount.Value)).FontSize(10);
                        if (comparisonAmount.Value < 0) span.FontColor(ReportStyles.NegativeColor);
                    }
                    else
                    {
                        text.Span("—").FontSize(10).FontColor(ReportStyles.TextSecondary);
                    }
                });

            // Change percentage
            row.ConstantItem(70).Background(bgColor)
                .Padding(4)
                .AlignRight()
                .Text(text =>
                {
                    // The change column uses 9pt text, one point smaller than the amounts, to fit
                    // its narrower 70pt cell.
                    if (changePercent.HasValue)
                    {
                        // Zero counts as growth and gets the positive colour; only drops below
                        // zero get the negative colour.
                        var color = changePercent.Value >= 0 ? ReportStyles.SecondaryColor : ReportStyles.NegativeColor;
                        text.Span(ReportStyles.FormatPercent(changePercent.Value))
                            .FontSize(9).FontColor(color);
                    }
                    else
                    {
                        text.Span("—").FontSize(9).FontColor(ReportStyles.TextSecondary);
                    }
                });
        });
    }

    /// <summary>
    /// Adds a table whose layout is described by the given table descriptor action.
    /// </summary>
    public static void DataTable(this IContainer container, Action<TableDescriptor> tableContent)
    {
        container.Table(tableContent);
    }
}
