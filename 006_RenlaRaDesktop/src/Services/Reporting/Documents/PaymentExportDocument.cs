/*
 * Renders a landscape PDF report of invoice payments with QuestPDF. ComposeContent overrides the
 * base report document and stacks a payments table above a summary strip. PaymentExportData
 * carries the subtitle text, the filters, the rows, a precomputed total and a preformatted method
 * breakdown, and PaymentExportRow holds one payment line. The table's total row and the summary
 * both print TotalAmount as given rather than summing Rows, so callers must keep the two
 * consistent.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services.Reporting.Documents;

/// <summary>
/// PDF export document for invoice payments
/// </summary>
public class PaymentExportDocument : BaseReportDocument
{
    private readonly PaymentExportData _data;

    public override string Title => "Invoice Payments Report";
    public override string Subtitle
    {
        get
        {
            // The date range always comes first, and each filter is appended only when it is
            // non-empty. For example, DateRangeText "Q1" with CustomerFilter "X" and no method
            // filter gives "Q1  |  Customer: X".
            var parts = new List<string> { _data.DateRangeText };
            if (!string.IsNullOrEmpty(_data.CustomerFilter)) parts.Add($"Customer: {_data.CustomerFilter}");
            if (!string.IsNullOrEmpty(_data.MethodFilter)) parts.Add($"Method: {_data.MethodFilter}");
            return string.Join("  |  ", parts);
        }
    }
    /// <summary>
    /// The seven fixed columns already take 630 points before the relative Customer column, which
    /// suits the wider landscape page.
    /// </summary>
    public override PageOrientation DefaultOrientation => PageOrientation.Landscape;

    public PaymentExportDocument(PaymentExportData data, string? companyName = null)
        : base(companyName)
    {
        _data = data;
    }

    protected override void ComposeContent(IContainer container)
    {
        container.Column(column =>
        {
            // This puts a 12-point gap between the table and the summary cards below it.
            column.Spacing(12);
            column.Item().Element(ComposePaymentsTable);
            column.Item().Element(ComposeSummary);
        });
    }

    private void ComposePaymentsTable(IContainer container)
    {
        container.Table(table =>
        {
            // QuestPDF fills cells left to right and wraps every eight, so the header, each data
            // row and the total row must supply cells in exactly this order and count.
            table.ColumnsDefinition(columns =>
            {
                columns.ConstantColumn(100);  // Payment Date
                columns.ConstantColumn(100);  // Invoice Date
                columns.ConstantColumn(90);   // Invoice #
                // The Customer column absorbs whatever width remains after the fixed columns.
                columns.RelativeColumn();     // Customer
                columns.ConstantColumn(80);   // Method
                columns.ConstantColumn(120);  // Deposit Account
                columns.ConstantColumn(90);   // Amount
                columns.ConstantColumn(50);   // Linked
            });

            table.Header(header =>
            {
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(6)
                    .Text("Payment Date").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(6)
                    .Text("Invoice Date").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(6)
                    .Text("Invoice #").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(6)
                    .Text("Customer").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(6)
                    .Text("Method").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(6)
                    .Text("Deposit Account").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(6)
                    .AlignRight().Text("Amount").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
                header.Cell().Background(ReportStyles.SectionHeaderBg).Padding(6)
                    .AlignCenter().Text("Linked").FontSize(9).Bold().FontColor(ReportStyles.TextSecondary);
            });

            // This flag flips after each row, so the first row is transparent, the second shaded,
            // the third transparent, and so on.
            var isAlternate = false;
            foreach (var row in _data.Rows)
            {
                var bgColor = isAlternate ? Color.FromHex(ReportStyles.AlternateRowBg) : Colors.Transparent;

                table.Cell().Background(bgColor).Padding(6)
                    .Text(ReportStyles.FormatDate(row.PaymentDate)).FontSize(10);
                // A payment with no invoice date shows a dash instead of a formatted date.
                table.Cell().Background(bgColor).Padding(6)
                    .Text(row.InvoiceDate.HasValue ? ReportStyles.FormatDate(row.InvoiceDate.Value) : "—")
                    .FontSize(10).FontColor(ReportStyles.TextSecondary);
                table.Cell().Background(bgColor).Padding(6)
                    .Text(row.InvoiceNumber).FontSize(10);
                table.Cell().Background(bgColor).Padding(6)
                    .Text(row.CustomerName).FontSize(10);
                table.Cell().Background(bgColor).Padding(6)
                    .Text(row.Method).FontSize(9).FontColor(ReportStyles.TextSecondary);
                table.Cell().Background(bgColor).Padding(6)
                    .Text(row.DepositAccount).FontSize(9).FontColor(ReportStyles.TextSecondary);
                // Zero and positive amounts use the secondary color, and only negative amounts use
                // the negative color.
                table.Cell().Background(bgColor).Padding(6).AlignRight()
                    .Text(ReportStyles.FormatCurrency(row.Amount, true)).FontSize(10)
                    .FontColor(row.Amount >= 0 ? ReportStyles.SecondaryColor : ReportStyles.NegativeColor);
                table.Cell().Background(bgColor).Padding(6).AlignCenter()
                    .Text(row.IsLinked ? "Yes" : "No").FontSize(9)
                    .FontColor(row.IsLinked ? ReportStyles.SecondaryColor : ReportStyles.TextSecondary);

                isAlternate = !isAlternate;
            }

            // Total row
            table.Cell().ColumnSpan(6).Background(ReportStyles.HeaderBackground).Padding(6)
                .Text("TOTAL").FontSize(10).Bold();
            // The TOTAL label spans the first six columns, so this amount lands in column seven,
            // directly under Amount.
            table.Cell().Background(ReportStyles.HeaderBackground).Padding(6).AlignRight()
                .Text(ReportStyles.FormatCurrency(_data.TotalAmount, true)).FontSize(10).Bold();
            // This empty cell fills the Linked column so the total row completes all eight cells.
            table.Cell().Background(ReportStyles.HeaderBackground).Padding(6);
        });
    }

    private void ComposeSummary(IContainer container)
    {
        container.Row(row =>
        {
            row.RelativeItem().Background(ReportStyles.PrimaryColor).Padding(12).Column(col =>
            {
                col.Item().Text("Total Payments").FontSize(9).FontColor(Colors.White.WithAlpha(200));
                // The count comes from Rows.Count, independent of TotalAmount.
                col.Item().Text($"{_data.Rows.Count} payments").FontSize(14).Bold().FontColor(Colors.White);
            });

            // This fixed 12-point spacer separates the summary cards.
            row.ConstantItem(12);

            row.RelativeItem().Background(ReportStyles.SecondaryColor).Padding(12).Column(col =>
            {
                col.Item().Text("Total Amount").FontSize(9).FontColor(Colors.White.WithAlpha(200));
                col.Item().Text(ReportStyles.FormatCurrency(_data.TotalAmount, true)).FontSize(18).Bold().FontColor(Colors.White);
            });

            // The breakdown card appears only when text is supplied. Its relative weight of 2
            // splits the row 1:1:2 across the three cards, and without it the two cards split the
            // row evenly.
            if (!string.IsNullOrEmpty(_data.MethodBreakdown))
            {
                row.ConstantItem(12);
                row.RelativeItem(2).Background(Color.FromHex(ReportStyles.HeaderBackground)).Padding(12).Column(col =>
                {
                    col.Item().Text("Breakdown by Method").FontSize(9).FontColor(ReportStyles.TextSecondary);
                    col.Item().Text(_data.MethodBreakdown).FontSize(9).FontColor(ReportStyles.TextPrimary);
                });
            }
        });
    }
}

/// <summary>
/// Data model for payment export PDF
/// </summary>
public class PaymentExportData
{
    /// <summary>
    /// This text is always the first subtitle segment, and when left at its default the subtitle
    /// starts with an empty string.
    /// </summary>
    public string DateRangeText { get; init; } = string.Empty;
    public string? CustomerFilter { get; init; }
    public string? MethodFilter { get; init; }
    /// <summary>
    /// With the default empty list, the table renders only its header and the total row, and the
    /// summary shows "0 payments".
    /// </summary>
    public IReadOnlyList<PaymentExportRow> Rows { get; init; } = Array.Empty<PaymentExportRow>();
    /// <summary>
    /// This value is printed as supplied and is not computed from Rows.
    /// </summary>
    public decimal TotalAmount { get; init; }
    /// <summary>
    /// This text is printed verbatim as a single text block in the breakdown card.
    /// </summary>
    public string MethodBreakdown { get; init; } = string.Empty;
}

public class PaymentExportRow
{
    public DateTime PaymentDate { get; init; }
    /// <summary>
    /// When this is null, the Invoice Date cell shows a dash.
    /// </summary>
    public DateTime? InvoiceDate { get; init; }
    public string InvoiceNumber { get; init; } = string.Empty;
    public string CustomerName { get; init; } = string.Empty;
    public string Method { get; init; } = string.Empty;
    public string DepositAccount { get; init; } = string.Empty;
    public decimal Amount { get; init; }
    /// <summary>
    /// This flag is rendered as "Yes" in the secondary color or "No" in the muted text color.
    /// </summary>
    public bool IsLinked { get; init; }
}
