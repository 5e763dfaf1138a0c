using System.Globalization;
using System.Text;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using ClosedXML.Excel;
using RenlaRa.Application.Invoices.DTOs;
using RenlaRa.Desktop.Services.Reporting;

namespace RenlaRa.Desktop.Services.Export;

/// <summary>
/// Writes the invoice and payment lists as CSV, and customer statements as XLSX or PDF. Without an
/// override path the user picks the file in a save dialog over the main window; a cancelled
/// dialog writes nothing and returns an empty path.
/// </summary>
public class InvoiceExportService : IInvoiceExportService
{
    private readonly IDesktopSettingsService? _settingsService;

    public InvoiceExportService(IDesktopSettingsService? settingsService = null)
    {
        _settingsService = settingsService;
    }

    public async Task<string> ExportInvoicesAsync(
        IReadOnlyList<InvoiceListItemDto> invoices,
        string? overridePath = null,
        CancellationToken ct = default)
    {
        var path = overridePath ?? await RequestPathAsync("Invoices", "csv");
        if (string.IsNullOrEmpty(path))
        {
            return string.Empty;
        }

        var sb = new StringBuilder();
        AppendCsvLine(sb, "Invoice #", "Customer", "Issue Date", "Due Date", "Status",
            "Total", "Amount Paid", "Amount Due", "Overdue", "Sent Date", "Paid Date", "Check #");
        foreach (var invoice in invoices)
        {
            AppendCsvLine(sb,
                invoice.InvoiceNumber,
                invoice.CustomerName,
                FormatDate(invoice.IssueDate),
                FormatDate(invoice.DueDate),
                invoice.StatusDisplayName,
                FormatAmount(invoice.Total),
                FormatAmount(invoice.AmountPaid),
                FormatAmount(invoice.AmountDue),
                invoice.IsOverdue ? "Yes" : "No",
                FormatDate(invoice.SentDate),
                FormatDate(invoice.PaidDate),
                invoice.CheckNumberSummary ?? "");
        }

        // The UTF-8 byte order mark lets Excel detect the encoding when it opens the CSV.
        await File.WriteAllTextAsync(path, sb.ToString(), new UTF8Encoding(true), ct);
        return path;
    }

    public async Task<string> ExportPaymentsAsync(
        IReadOnlyList<InvoicePaymentListItemDto> payments,
        string? overridePath = null,
        CancellationToken ct = default)
    {
        var path = overridePath ?? await RequestPathAsync("Payments Received", "csv");
        if (string.IsNullOrEmpty(path))
        {
            return string.Empty;
        }

        var sb = new StringBuilder();
        AppendCsvLine(sb, "Payment Date", "Invoice #", "Customer", "Invoice Date", "Amount",
            "Method", "Reference #", "Deposit Account", "Notes");
        foreach (var payment in payments)
        {
            AppendCsvLine(sb,
                FormatDate(payment.PaymentDate),
                payment.InvoiceNumber,
                payment.CustomerName,
                FormatDate(payment.InvoiceDate),
                FormatAmount(payment.Amount),
                payment.MethodDisplayName,
                payment.ReferenceNumber ?? "",
                payment.DepositAccountName ?? "",
                payment.Notes ?? "");
        }

        await File.WriteAllTextAsync(path, sb.ToString(), new UTF8Encoding(true), ct);
        return path;
    }

    public async Task<string> ExportStatementXlsxAsync(
        InvoiceStatementReportDto report,
        string? overridePath = null,
        CancellationToken ct = default)
    {
        var path = overridePath ?? await RequestPathAsync(StatementFileName(report), "xlsx");
        if (string.IsNullOrEmpty(path))
        {
            return string.Empty;
        }

        await Task.Run(() =>
        {
            using var workbook = new XLWorkbook();
            var sheet = workbook.Worksheets.Add("Statement");
            var row = 1;

            sheet.Cell(row, 1).Value = "Account Statement";
            sheet.Cell(row, 1).Style.Font.Bold = true;
            sheet.Cell(row, 1).Style.Font.FontSize = 14;
            row++;
            if (!string.IsNullOrWhiteSpace(report.CustomerName))
            {
                sheet.Cell(row++, 1).Value = "Statement for " + report.CustomerName;
            }
            if (report.PeriodStart.HasValue && report.PeriodEnd.HasValue)
            {
                sheet.Cell(row++, 1).Value = $"{report.PeriodStart:MMM d, yyyy} – {report.PeriodEnd:MMM d, yyyy}";
            }
            row++;

            string[] headers = ["Date", "Invoice / Method", "Description", "Check #", "Amount", "Balance"];
            for (var c = 0; c < headers.Length; c++)
            {
                var cell = sheet.Cell(row, c + 1);
                cell.Value = headers[c];
                cell.Style.Font.Bold = true;
                cell.Style.Font.FontColor = XLColor.White;
                cell.Style.Fill.BackgroundColor = XLColor.FromHtml(ReportStyles.PrimaryColor);
            }
            var headerRow = row;
            row++;

            // Each invoice is one shaded row with its total and balance, followed by one row per
            // payment, as in the PDF statement.
            foreach (var invoice in report.Rows)
            {
                sheet.Cell(row, 1).Value = invoice.IssueDate;
                sheet.Cell(row, 2).Value = invoice.InvoiceNumber;
                sheet.Cell(row, 3).Value = "Invoice — " + invoice.StatusDisplayName;
                sheet.Cell(row, 5).Value = invoice.Total;
                sheet.Cell(row, 6).Value = invoice.Balance;
                sheet.Range(row, 1, row, 6).Style.Fill.BackgroundColor = XLColor.FromHtml("#EEEEEE");
                sheet.Range(row, 1, row, 6).Style.Font.Bold = true;
                row++;

                foreach (var payment in invoice.Payments)
                {
                    sheet.Cell(row, 1).Value = payment.PaymentDate;
                    sheet.Cell(row, 2).Value = payment.MethodDisplayName;
                    sheet.Cell(row, 3).Value = "Payment on " + invoice.InvoiceNumber;
                    // A reference number is shown only for check payments.
                    sheet.Cell(row, 4).Value = payment.Method == Domain.Billing.PaymentMethod.Check
                        ? payment.ReferenceNumber ?? ""
                        : "";
                    sheet.Cell(row, 5).Value = -payment.Amount;
                    row++;
                }
            }

            sheet.Range(headerRow + 1, 1, Math.Max(row - 1, headerRow + 1), 1).Style.DateFormat.Format = "MM/dd/yyyy";
            sheet.Range(headerRow + 1, 5, Math.Max(row - 1, headerRow + 1), 6).Style.NumberFormat.Format = "#,##0.00;(#,##0.00)";

            row++;
            row = AddTotalRow(sheet, row, "Total Invoiced", report.TotalInvoiced);
            row = AddTotalRow(sheet, row, "Total Paid", report.TotalPaid);
            AddTotalRow(sheet, row, "Balance Due", report.TotalOutstanding);

            sheet.Columns().AdjustToContents();
            workbook.SaveAs(path);
        }, ct);

        return path;
    }

    public async Task<string> ExportStatementPdfAsync(
        InvoiceStatementReportDto report,
        string? overridePath = null,
        CancellationToken ct = default)
    {
        var path = overridePath ?? await RequestPathAsync(StatementFileName(report), "pdf");
        if (string.IsNullOrEmpty(path))
        {
            return string.Empty;
        }

        var companyName = _settingsService?.CompanyName;
        await Task.Run(() =>
        {
            var document = new InvoiceStatementPdfDocument(report,
                string.IsNullOrWhiteSpace(companyName) ? null : companyName);
            document.GeneratePdf(path);
        }, ct);

        return path;
    }

    private static int AddTotalRow(IXLWorksheet sheet, int row, string label, decimal amount)
    {
        sheet.Cell(row, 5).Value = label;
        sheet.Cell(row, 5).Style.Font.Bold = true;
        sheet.Cell(row, 6).Value = amount;
        sheet.Cell(row, 6).Style.NumberFormat.Format = "#,##0.00;(#,##0.00)";
        sheet.Cell(row, 6).Style.Font.Bold = true;
        return row + 1;
    }

    private static string StatementFileName(InvoiceStatementReportDto report) =>
        string.IsNullOrWhiteSpace(report.CustomerName)
            ? "Statement"
            : "Statement - " + string.Join("_", report.CustomerName.Split(Path.GetInvalidFileNameChars()));

    private static async Task<string?> RequestPathAsync(string suggestedFileName, string format)
    {
        var mainWindow = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        if (mainWindow == null)
        {
            return null;
        }

        return await ExportFileDialog.RequestSavePathAsync(mainWindow, suggestedFileName, format);
    }

    private static string FormatDate(DateTime? date) =>
        date?.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) ?? "";

    // Invariant F2 keeps commas out of the numbers, so they need no quoting in the CSV.
    private static string FormatAmount(decimal amount) =>
        amount.ToString("F2", CultureInfo.InvariantCulture);

    private static void AppendCsvLine(StringBuilder sb, params string[] values) =>
        sb.AppendLine(string.Join(",", values.Select(EscapeCsvValue)));

    private static string EscapeCsvValue(string value)
    {
        if (string.IsNullOrEmpty(value)) return "";

        // A value is quoted only when it holds a comma, quote or line break; inner quotes are
        // doubled.
        if (value.Contains(',') || value.Contains('"') || value.Contains('\n') || value.Contains('\r'))
        {
            return $"\"{value.Replace("\"", "\"\"")}\"";
        }

        return value;
    }
}
