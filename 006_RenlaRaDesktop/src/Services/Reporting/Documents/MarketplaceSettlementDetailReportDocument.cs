/*
 * Renders a single-settlement PDF report with QuestPDF: a data record holds the settlement's
 * totals, status and posted lines, and the document class reads it to lay out a summary band
 * followed by a line-item table. The document keeps the one record it is given and reads it
 * whenever it composes, so the title, subtitle and body all come from that record. The default
 * page orientation is landscape.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services.Reporting.Documents;

/// <summary>
/// Data for the marketplace settlement detail document.
/// Holds a settlement's totals, status, and line items with type and amount.
/// </summary>
public class MarketplaceSettlementDetailReportData
{
    public string Title { get; init; } = "Settlement Detail";
    public string PeriodLabel { get; init; } = string.Empty;
    public string Status { get; init; } = string.Empty;
    public decimal GrossSales { get; init; }
    public decimal TotalFees { get; init; }
    public decimal TotalRefunds { get; init; }
    public decimal NetPayout { get; init; }
    public List<SettlementLineData> Lines { get; init; } = new();
}

public class SettlementLineData
{
    public string PostingDate { get; init; } = string.Empty;
    public string TransactionType { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public string? OrderId { get; init; }
    public string? Sku { get; init; }
    public string Category { get; init; } = string.Empty;
    public decimal Amount { get; init; }
}

public class MarketplaceSettlementDetailReportDocument : BaseReportDocument
{
    private readonly MarketplaceSettlementDetailReportData _data;

    public override string Title => _data.Title;
    public override string Subtitle => _data.PeriodLabel;
    public override PageOrientation DefaultOrientation => PageOrientation.Landscape;

    /// <summary>
    /// The data reference is kept as is, not copied, so lines added to its list after construction
    /// but before rendering still appear.
    /// </summary>
    public MarketplaceSettlementDetailReportDocument(MarketplaceSettlementDetailReportData data, string? companyName = null)
        : base(companyName)
    {
        _data = data;
    }

    protected override void ComposeContent(IContainer container)
    {
        // The summary band always renders, with 12 points between it and the table. The line
        // table, header row included, is left out entirely when there are no lines, so an empty
        // settlement shows only its totals and status.
        container.Column(column =>
        {
            column.Spacing(12);

            // Summary header
            column.Item().Element(ComposeSummaryHeader);

            // Line items table
            if (_data.Lines.Count > 0)
                column.Item().Element(ComposeLineItemsTable);
        });
    }

    private void ComposeSummaryHeader(IContainer container)
    {
        container.Column(column =>
        {
            column.Item().Background(ReportStyles.SectionHeaderBg).Padding(6).Text("SETTLEMENT SUMMARY").Bold().FontSize(11).FontColor(ReportStyles.PrimaryColor);

            // Five equal-weight columns show gross, fees, refunds, net payout and status. The
            // amounts are shown as stored, with no check that net payout equals gross less fees
            // and refunds, and refunds and status get no accent colour.
            column.Item().PaddingTop(8).Background(ReportStyles.HeaderBackground).Padding(10).Row(row =>
            {
                row.RelativeItem(1).Column(col =>
                {
                    col.Item().Text("GROSS SALES").FontSize(9).FontColor(ReportStyles.TextSecondary);
                    col.Item().Text(ReportStyles.FormatCurrency(_data.GrossSales)).Bold().FontSize(14).FontColor(ReportStyles.SecondaryColor);
                });
                row.RelativeItem(1).Column(col =>
                {
                    col.Item().Text("FEES").FontSize(9).FontColor(ReportStyles.TextSecondary);
                    col.Item().Text(ReportStyles.FormatCurrency(_data.TotalFees)).Bold().FontSize(14).FontColor(ReportStyles.NegativeColor);
                });
                row.RelativeItem(1).Column(col =>
                {
                    col.Item().Text("REFUNDS").FontSize(9).FontColor(ReportStyles.TextSecondary);
                    col.Item().Text(ReportStyles.FormatCurrency(_data.TotalRefunds)).Bold().FontSize(14);
                });
                row.RelativeItem(1).Column(col =>
                {
                    col.Item().Text("NET PAYOUT").FontSize(9).FontColor(ReportStyles.TextSecondary);
                    col.Item().Text(ReportStyles.FormatCurrency(_data.NetPayout)).Bold().FontSize(14).FontColor(ReportStyles.PrimaryColor);
                });
                row.RelativeItem(1).Column(col =>
                {
                    col.Item().Text("STATUS").FontSize(9).FontColor(ReportStyles.TextSecondary);
                    // Status is printed verbatim, so an empty string leaves a blank value under
                    // its label.
                    col.Item().Text(_data.Status).Bold().FontSize(14);
                });
            });
        });
    }

    private void ComposeLineItemsTable(IContainer container)
    {
        container.Column(column =>
        {
            // The section title includes the line count, so 12 lines gives LINE ITEMS (12).
            column.Item().Background(ReportStyles.SectionHeaderBg).Padding(6).Text($"LINE ITEMS ({_data.Lines.Count})").Bold().FontSize(11).FontColor(ReportStyles.PrimaryColor);

            // The header row's widths (70, 100, relative 2, 100, 80, 80, 80) must match the data
            // rows below, or the columns misalign. Only Description stretches with the page width.
            column.Item()
                .PaddingTop(4)
                .BorderBottom(1)
                .BorderColor(ReportStyles.BorderColor)
                .PaddingBottom(4)
                .Row(row =>
                {
                    row.ConstantItem(70).Text("Date").Bold().FontSize(9);
                    row.ConstantItem(100).Text("Type").Bold().FontSize(9);
                    row.RelativeItem(2).Text("Description").Bold().FontSize(9);
                    row.ConstantItem(100).Text("Order").Bold().FontSize(9);
                    row.ConstantItem(80).Text("SKU").Bold().FontSize(9);
                    row.ConstantItem(80).Text("Category").Bold().FontSize(9);
                    row.ConstantItem(80).AlignRight().Text("Amount").Bold().FontSize(9);
                });

            // Row shading alternates and starts unshaded: the first, third and fifth lines are
            // white, and the second and fourth get the alternate background. The flag flips after
            // each row is added.
            bool alternate = false;
            foreach (var line in _data.Lines)
            {
                var background = alternate ? Color.FromHex(ReportStyles.AlternateRowBg) : Colors.White;
                column.Item().Background(background).PaddingVertical(3).Row(row =>
                {
                    row.ConstantItem(70).Text(line.PostingDate).FontSize(10);
                    row.ConstantItem(100).Text(line.TransactionType).FontSize(10);
                    row.RelativeItem(2).Text(line.Description).FontSize(10);
                    // Order and SKU are optional, so a null shows as an empty cell.
                    row.ConstantItem(100).Text(line.OrderId ?? "").FontSize(10);
                    row.ConstantItem(80).Text(line.Sku ?? "").FontSize(10);
                    row.ConstantItem(80).Text(line.Category).FontSize(10);
                    // Only negative amounts take the negative colour, and zero and positive
                    // amounts use the primary text colour, so -4.50 is highlighted while 0 is not.
                    row.ConstantItem(80).AlignRight().Text(ReportStyles.FormatCurrency(line.Amount)).FontSize(10)
                        .FontColor(line.Amount < 0 ? ReportStyles.NegativeColor : ReportStyles.TextPrimary);
                });
                alternate = !alternate;
            }
        });
    }
}
