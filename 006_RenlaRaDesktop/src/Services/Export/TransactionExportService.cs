/*
 * Exports a flat list of transaction rows to CSV, PDF or XLSX, alongside an adapter that describes
 * the exportable fields and a static dispatcher that picks an exporter. CSV and XLSX both build
 * their columns with BuildHeaders and BuildRowValues, which add the optional columns in the same
 * order so that values[i] always belongs under headers[i]. CSV writes these strings as they are.
 * XLSX turns the date column back into a real date and parses amount strings into numbers. PDF
 * hands the whole data object to a document class. The writer routes standard exports by a format
 * string and grouped exports by the configuration's format enum.
 */
using System.Globalization;
using System.Text;
using ClosedXML.Excel;
using RenlaRa.Application.Export.Interfaces;
using RenlaRa.Application.Export.Models;
using RenlaRa.Desktop.Services.Reporting;
using RenlaRa.Desktop.Services.Reporting.Documents;

namespace RenlaRa.Desktop.Services.Export;

/// <summary>
/// Data structure for transaction export consumed by ViewModels.
/// </summary>
public class TransactionExportData
{
    public required List<TransactionExportRow> Rows { get; init; }
    public required string Title { get; init; }
    public required string Subtitle { get; init; }
    /// <summary>
    /// These four flags decide which optional columns both the headers and the row values contain;
    /// they must be read the same way by both builders.
    /// </summary>
    public bool ShowAccountColumn { get; init; }
    public bool ShowMemoColumn { get; init; }
    /// <summary>
    /// When set, the single Amount column becomes two columns, Charge and Credit, chosen by the
    /// sign of each amount.
    /// </summary>
    public bool UseDebitCreditMode { get; init; }
    public bool ShowBalanceColumn { get; init; }
}

public class TransactionExportRow
{
    public DateTime Date { get; init; }
    public string? CheckNumber { get; init; }
    public string Payee { get; init; } = "";
    public string? AccountName { get; init; }
    public string? Category { get; init; }
    public string? Memo { get; init; }
    public decimal Amount { get; init; }
    /// <summary>
    /// A null running balance gives an empty Balance cell in both CSV and XLSX.
    /// </summary>
    public decimal? RunningBalance { get; init; }
}

/// <summary>
/// IExportDataSource adapter for Transactions.
/// </summary>
public class TransactionExportDataSource : IExportDataSource
{
    private readonly string _title;

    public TransactionExportDataSource(string title)
    {
        _title = title;
    }

    public string ExportTitle => _title;

    /// <summary>
    /// Each entry pairs a key with a display label; the IsGroupable flag alone decides membership
    /// in AvailableGroupingFields.
    /// </summary>
    public IReadOnlyList<ExportFieldDefinition> AvailableFields { get; } = new[]
    {
        new ExportFieldDefinition("Date", "Date", ExportFieldType.Date, IsGroupable: true),
        new ExportFieldDefinition("CheckNumber", "Check #", ExportFieldType.Text, IsGroupable: false),
        new ExportFieldDefinition("Account", "Account", ExportFieldType.Text, IsGroupable: true),
        new ExportFieldDefinition("Payee", "Payee", ExportFieldType.Text, IsGroupable: true),
        new ExportFieldDefinition("Category", "Category", ExportFieldType.Text, IsGroupable: true),
        new ExportFieldDefinition("Memo", "Memo", ExportFieldType.Text, IsGroupable: false),
        new ExportFieldDefinition("Amount", "Amount", ExportFieldType.Currency, IsGroupable: false),
        new ExportFieldDefinition("Tags", "Tags", ExportFieldType.Text, IsGroupable: true),
        new ExportFieldDefinition("Balance", "Balance", ExportFieldType.Currency, IsGroupable: false),
        new ExportFieldDefinition("Type", "Type", ExportFieldType.Text, IsGroupable: true),
        new ExportFieldDefinition("Status", "Status", ExportFieldType.Text, IsGroupable: true),
    };

    /// <summary>
    /// A new filtered list is built on every read of this property.
    /// </summary>
    public IReadOnlyList<ExportFieldDefinition> AvailableGroupingFields =>
        AvailableFields.Where(f => f.IsGroupable).ToList();

    /// <summary>
    /// The default selection is the four fields keyed Date, Payee, Category and Amount, in the
    /// order they appear in AvailableFields.
    /// </summary>
    public IReadOnlyList<ExportFieldDefinition> DefaultVisibleFields =>
        AvailableFields.Where(f => f.Key is "Date" or "Payee" or "Category" or "Amount").ToList();
}

public class TransactionExportService : ITransactionExportService
{
    public Task ExportToCsvAsync(TransactionExportData data, string filePath)
    {
        var sb = new StringBuilder();

        var headers = BuildHeaders(data);
        sb.AppendLine(string.Join(",", headers.Select(EscapeCsvValue)));

        foreach (var row in data.Rows)
        {
            var values = BuildRowValues(data, row);
            sb.AppendLine(string.Join(",", values.Select(EscapeCsvValue)));
        }

        // UTF8Encoding(true) writes a byte order mark at the start of the file ahead of the header
        // line.
        return File.WriteAllTextAsync(filePath, sb.ToString(), new UTF8Encoding(true));
    }

    public Task ExportToPdfAsync(TransactionExportData data, string filePath)
    {
        // PDF generation runs on a thread-pool task, so the returned task completes only after the
        // file has been written.
        return Task.Run(() =>
        {
            var document = new TransactionExportDocument(data);
            document.GeneratePdf(filePath);
        });
    }

    public Task ExportToXlsxAsync(TransactionExportData data, string filePath)
    {
        return Task.Run(() =>
        {
            using var workbook = new XLWorkbook();
            var sheet = workbook.Worksheets.Add("Transactions");

            var headers = BuildHeaders(data);

            for (int i = 0; i < headers.Count; i++)
            {
                var cell = sheet.Cell(1, i + 1);
                cell.Value = headers[i];
                cell.Style.Font.Bold = true;
                cell.Style.Font.FontColor = XLColor.White;
                cell.Style.Fill.BackgroundColor = XLColor.FromHtml(ReportStyles.PrimaryColor);
                cell.Style.Border.BottomBorder = XLBorderStyleValues.Medium;
            }

            for (int r = 0; r < data.Rows.Count; r++)
            {
                var row = data.Rows[r];
                var values = BuildRowValues(data, row);

                for (int c = 0; c < values.Count; c++)
                {
                    var cell = sheet.Cell(r + 2, c + 1);
                    // Matching on the header text depends on headers and values having the same
                    // count and order, which both builders guarantee.
                    var header = headers[c];
                    var value = values[c];

                    if (header == "Date" && !string.IsNullOrEmpty(value))
                    {
                        // The cell gets the row's DateTime instead of the formatted string, so the
                        // spreadsheet stores a real date value displayed as MM/dd/yyyy.
                        cell.Value = row.Date;
                        cell.Style.DateFormat.Format = "MM/dd/yyyy";
                    }
                    else if (IsAmountHeader(header) && decimal.TryParse(value,
                        NumberStyles.Any, CultureInfo.InvariantCulture, out var decValue))
                    {
                        // The invariant F2 strings parse back to decimals, e.g. "1234.50" becomes
                        // 1234.5 and displays as 1,234.50. An empty string, such as the unused
                        // side of Charge/Credit or a null balance, fails TryParse and falls
                        // through to an empty text cell.
                        cell.Value = decValue;
                        cell.Style.NumberFormat.Format = "#,##0.00";
                    }
                    else
                    {
                        cell.Value = value;
                    }
                }
            }

            // Column widths are fitted only after every row has been written, so long values widen
            // their columns; the header row is then frozen while the sheet scrolls.
            sheet.Columns().AdjustToContents();
            sheet.SheetView.FreezeRows(1);

            workbook.SaveAs(filePath);
        });
    }

    // ---------- helpers ----------

    private static List<string> BuildHeaders(TransactionExportData data)
    {
        // Column order is fixed: Date, Check #, optional Account, Payee, Category, optional Memo,
        // the amount column or columns, optional Balance. BuildRowValues must follow the same
        // order.
        var headers = new List<string> { "Date", "Check #" };
        if (data.ShowAccountColumn) headers.Add("Account");
        headers.Add("Payee");
        headers.Add("Category");
        if (data.ShowMemoColumn) headers.Add("Memo");

        if (data.UseDebitCreditMode)
        {
            headers.Add("Charge");
            headers.Add("Credit");
        }
        else
        {
            headers.Add("Amount");
        }

        if (data.ShowBalanceColumn) headers.Add("Balance");
        return headers;
    }

    private static List<string> BuildRowValues(TransactionExportData data, TransactionExportRow row)
    {
        var values = new List<string>
        {
            row.Date.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture),
            row.CheckNumber ?? ""
        };

        if (data.ShowAccountColumn) values.Add(row.AccountName ?? "");
        values.Add(row.Payee);
        values.Add(row.Category ?? "");
        if (data.ShowMemoColumn) values.Add(row.Memo ?? "");

        if (data.UseDebitCreditMode)
        {
            // A negative amount goes to Charge as its absolute value, and zero or a positive
            // amount goes to Credit. For example, -25.5 gives "25.50","" and 0 gives "","0.00".
            if (row.Amount < 0)
            {
                values.Add(Math.Abs(row.Amount).ToString("F2", CultureInfo.InvariantCulture));
                values.Add("");
            }
            else
            {
                values.Add("");
                values.Add(row.Amount.ToString("F2", CultureInfo.InvariantCulture));
            }
        }
        else
        {
            // F2 with the invariant culture always uses a period and has no thousands separator,
            // so 1234.5 becomes 1234.50 and never needs CSV quoting.
            values.Add(row.Amount.ToString("F2", CultureInfo.InvariantCulture));
        }

        if (data.ShowBalanceColumn)
            values.Add(row.RunningBalance?.ToString("F2", CultureInfo.InvariantCulture) ?? "");

        return values;
    }

    private static bool IsAmountHeader(string header) =>
        header is "Amount" or "Charge" or "Credit" or "Balance";

    /// <summary>
    /// A value is wrapped in quotes only when it contains a comma, quote, CR or LF, and any inner
    /// quote is doubled. For example, He said "hi", ok becomes "He said ""hi"", ok". Null and empty
    /// values both become an empty field.
    /// </summary>
    private static string EscapeCsvValue(string value)
    {
        if (string.IsNullOrEmpty(value)) return "";

        if (value.Contains(',') || value.Contains('"') || value.Contains('\n') || value.Contains('\r'))
        {
            return $"\"{value.Replace("\"", "\"\"")}\"";
        }

        return value;
    }
}

/// <summary>
/// Service-based writer helpers — call these from ViewModels instead of duplicating format logic.
/// </summary>
public static class TransactionExportWriter
{
    public static Task WriteStandardAsync(ITransactionExportService service,
        TransactionExportData data, string format, string filePath)
    {
        // Format matching is exact and case-sensitive. Any other string returns an already
        // completed task and writes no file.
        return format switch
        {
            "csv" => service.ExportToCsvAsync(data, filePath),
            "pdf" => service.ExportToPdfAsync(data, filePath),
            "xlsx" => service.ExportToXlsxAsync(data, filePath),
            _ => Task.CompletedTask
        };
    }

    public static Task WriteGroupedAsync(
        RenlaRa.Application.Export.Models.ExportGroupNode grouped,
        RenlaRa.Application.Export.Models.ExportConfiguration config,
        IReadOnlyList<RenlaRa.Application.Export.Models.ExportFieldDefinition> fields,
        string title,
        string filePath)
    {
        // The work runs on the thread pool and the async lambda awaits the Excel and CSV
        // exporters, so the returned task ends when the file is written. A format not listed in
        // the switch does nothing.
        return Task.Run(async () =>
        {
            switch (config.Format)
            {
                case RenlaRa.Application.Export.Models.ExportFormat.Pdf:
                    var pdfDoc = new GroupedTransactionExportDocument(grouped, config, fields, title);
                    // Paper size, orientation and margins from the configuration must be applied
                    // before GeneratePdf, which lays out the pages.
                    pdfDoc.ConfigurePageLayout(
                        ExportLayoutHelper.MapPaperSize(config.PaperSize),
                        ExportLayoutHelper.MapOrientation(config.Orientation),
                        ExportLayoutHelper.MapMargins(config.Margins));
                    pdfDoc.GeneratePdf(filePath);
                    break;
                case RenlaRa.Application.Export.Models.ExportFormat.Excel:
                    await GroupedExcelExporter.ExportAsync(filePath, grouped, config, fields);
                    break;
                case RenlaRa.Application.Export.Models.ExportFormat.Csv:
                    await GroupedCsvExporter.ExportAsync(filePath, grouped, config, fields);
                    break;
            }
        });
    }
}
