/*
 * Builds a portrait customer account statement PDF on top of the base report document, supplying
 * the title, subtitle and orientation through overridden properties and the page body through
 * ComposeContent. The body is one column: an optional customer heading, then a six-column table in
 * which each invoice gets a shaded row followed by one plain row per payment, then a right-aligned
 * totals block. Every figure comes from the report DTO given to the constructor. Nothing is summed
 * here, so the footer shows the DTO's totals as they are, not totals recomputed from the table
 * rows.
 */
using RenlaRa.Application.Invoices.DTOs;
using RenlaRa.Desktop.Services.Reporting;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services.Export;

/// <summary>
/// Customer account statement PDF with payment sub-rows under each invoice
/// (like a checkbook register).
/// </summary>
public class InvoiceStatementPdfDocument : BaseReportDocument
{
    private readonly InvoiceStatementReportDto _report;

    public override string Title => "Account Statement";

    public override string Subtitle
    {
        get
        {
            // A date range appears only when both ends are set; a period with only one end, or
            // neither, gives an empty subtitle.
            if (_report.PeriodStart.HasValue && _report.PeriodEnd.HasValue)
                return $"{_report.PeriodStart:MMM d, yyyy} – {_report.PeriodEnd:MMM d, yyyy}";
            return string.Empty;
        }
    }

    public override PageOrientation DefaultOrientation => PageOrientation.Portrait;

    public InvoiceStatementPdfDocument(InvoiceStatementReportDto report, string? companyName = null)
        : base(companyName)
    {
        _report = report;
    }

    protected override void ComposeContent(IContainer container)
    {
        container.Column(column =>
        {
            // A null, empty or whitespace-only customer name leaves out the heading entirely, so
            // the table starts at the top of the body.
            if (!string.IsNullOrWhiteSpace(_report.CustomerName))
            {
                column.Item().PaddingBottom(8).Text("Statement for " + _report.CustomerName)
                    .FontSize(14).SemiBold();
            }

            column.Item().Table(table =>
            {
                // Date, Invoice / Method, Description, Check #, Amount, Balance
                table.ColumnsDefinition(columns =>
                {
                    columns.ConstantColumn(90);  // Date
                    columns.ConstantColumn(90);  // Invoice / Method
                    // Description is the only relative column, so it takes whatever width the five
                    // fixed-point columns leave; its factor of 2 has no effect while it stays the
                    // only one.
                    columns.RelativeColumn(2);   // Description
                    columns.ConstantColumn(70);  // Check #
                    columns.ConstantColumn(90);  // Amount
                    columns.ConstantColumn(90);  // Balance
                });

                table.Header(header =>
                {
                    AddHeader(header.Cell(), "Date");
                    AddHeader(header.Cell(), "Invoice / Method");
                    AddHeader(header.Cell(), "Description");
                    AddHeader(header.Cell(), "Check #");
                    AddHeader(header.Cell(), "Amount", alignRight: true);
                    AddHeader(header.Cell(), "Balance", alignRight: true);
                });

                // The table fills cells left to right and wraps after six, so every invoice row
                // and payment row must add exactly six cells. The empty Check # cell on the
                // invoice row and the empty Balance cell on each payment row are placeholders that
                // keep later cells in the right columns.
                foreach (var inv in _report.Rows)
                {
                    // Invoice header row
                    table.Cell().Background(Colors.Grey.Lighten3).Padding(4).Text(inv.IssueDate.ToString("MM/dd/yyyy"));
                    table.Cell().Background(Colors.Grey.Lighten3).Padding(4).Text(inv.InvoiceNumber).SemiBold();
                    table.Cell().Background(Colors.Grey.Lighten3).Padding(4).Text("Invoice — " + inv.StatusDisplayName).SemiBold();
                    table.Cell().Background(Colors.Grey.Lighten3).Padding(4).Text("");
                    table.Cell().Background(Colors.Grey.Lighten3).Padding(4).AlignRight().Text(inv.Total.ToString("C")).SemiBold();
                    // The balance is printed only on the invoice row; payment rows leave it blank
                    // rather than showing a running balance after each payment.
                    table.Cell().Background(Colors.Grey.Lighten3).Padding(4).AlignRight().Text(inv.Balance.ToString("C")).SemiBold();

                    // Payment sub-rows (indented)
                    foreach (var pay in inv.Payments)
                    {
                        table.Cell().Padding(4).Text(pay.PaymentDate.ToString("MM/dd/yyyy"));
                        table.Cell().Padding(4).Text(pay.MethodDisplayName);
                        table.Cell().Padding(4).Text("  ↳ Payment on " + inv.InvoiceNumber);
                        // A reference number is shown only for check payments. A check with a null
                        // reference, and every other method, gives a blank cell.
                        table.Cell().Padding(4).Text(pay.Method == Domain.Billing.PaymentMethod.Check ? pay.ReferenceNumber ?? "" : "");
                        // Payments appear as green amounts in parentheses, using the current
                        // culture's currency format, so 50 shows as ($50.00) under en-US.
                        table.Cell().Padding(4).AlignRight().Text($"({pay.Amount:C})").FontColor(Colors.Green.Darken2);
                        table.Cell().Padding(4).Text("");
                    }
                }
            });

            // Totals footer
            column.Item().PaddingTop(12).BorderTop(1).BorderColor(Colors.Grey.Medium);
            column.Item().PaddingTop(8).Row(row =>
            {
                // The empty relative item is a spacer that pushes the fixed 240-point totals block
                // to the right edge.
                row.RelativeItem();
                row.ConstantItem(240).Column(totals =>
                {
                    totals.Item().Row(r =>
                    {
                        r.RelativeItem().Text("Total Invoiced");
                        r.ConstantItem(100).AlignRight().Text(_report.TotalInvoiced.ToString("C"));
                    });
                    totals.Item().PaddingTop(4).Row(r =>
                    {
                        r.RelativeItem().Text("Total Paid");
                        r.ConstantItem(100).AlignRight().Text(_report.TotalPaid.ToString("C"));
                    });
                    totals.Item().PaddingTop(6).BorderTop(1).BorderColor(Colors.Grey.Medium).PaddingTop(6).Row(r =>
                    {
                        r.RelativeItem().Text("Balance Due").FontSize(13).SemiBold();
                        // Balance Due turns red only when the outstanding total is above zero;
                        // zero or a negative (credit) total is shown in green.
                        r.ConstantItem(100).AlignRight().Text(_report.TotalOutstanding.ToString("C"))
                            .FontSize(13).SemiBold()
                            .FontColor(_report.TotalOutstanding > 0 ? Colors.Red.Darken2 : Colors.Green.Darken2);
                    });
                });
            });
        });
    }

    /// <summary>
    /// Right alignment is applied to the container before the text is added, so the header label is
    /// right-aligned above the right-aligned Amount and Balance values.
    /// </summary>
    private static void AddHeader(IContainer cell, string text, bool alignRight = false)
    {
        var container = cell.Background(Colors.Grey.Darken1).Padding(6);
        if (alignRight) container = container.AlignRight();
        container.Text(text).FontColor(Colors.White).SemiBold();
    }
}
