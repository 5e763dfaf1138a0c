/*
 * Reads the first worksheet of an Excel workbook as raw rows, finds a header row near the top,
 * maps header text to column positions, and turns each following row into an account record.
 * Reading stops at the first row whose first cell is blank or "TOTAL". ParseAsync runs the parsing
 * on a thread-pool task and turns a missing file or any exception into a failed result.
 * ValidateFormat repeats the same header and row checks without building records and reports a row
 * count. Both share FindHeaderRow and BuildColumnMap, so a change to header detection affects
 * validation and parsing alike.
 */
using System.Data;
using System.Globalization;
using ExcelDataReader;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Import.QboMigration.DTOs;

namespace RenlaRa.Application.Import.QboMigration.Services;

/// <summary>
/// Parses QBO Account List Excel exports into structured account data.
/// Handles the QBO-specific Excel format with header detection.
/// </summary>
public class QboAccountsExcelParser
{
    /// <summary>
    /// Registers the code-page encodings once for the type, before any instance reads a file;
    /// ExcelDataReader needs them to decode legacy .xls workbooks on .NET Core.
    /// </summary>
    static QboAccountsExcelParser()
    {
        System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
    }
    /// <summary>
    /// Optional; every log call goes through ?. so the parser works with no logger.
    /// </summary>
    private readonly ILogger<QboAccountsExcelParser>? _logger;

    // Expected column names in QBO Account List export
    private const string FullNameColumn = "Full name";
    /// <summary>
    /// These names are matched against trimmed header text case-insensitively through
    /// BuildColumnMap. Full name and Type are required; the other three simply yield null values
    /// when absent.
    /// </summary>
    private const string TypeColumn = "Type";
    private const string DetailTypeColumn = "Detail type";
    private const string DescriptionColumn = "Description";
    private const string BalanceColumn = "Total balance";

    public QboAccountsExcelParser(ILogger<QboAccountsExcelParser>? logger = null)
    {
        _logger = logger;
    }

    /// <summary>
    /// Parses a QBO Account List Excel export file.
    /// </summary>
    public async Task<QboAccountsParseResult> ParseAsync(
        string filePath,
        CancellationToken cancellationToken = default)
    {
        _logger?.LogInformation("Parsing QBO accounts file: {FilePath}", filePath);

        try
        {
            // A missing file becomes a failed result rather than an exception.
            if (!File.Exists(filePath))
            {
                return QboAccountsParseResult.Failed($"File not found: {filePath}");
            }

            // The token is passed both to Task.Run, which then never starts an already cancelled
            // task, and to ParseFile, which checks it per row. The resulting
            // OperationCanceledException is caught below and returned as a failed result, not
            // rethrown.
            var accounts = await Task.Run(() => ParseFile(filePath, cancellationToken), cancellationToken);

            _logger?.LogInformation("Parsed {Count} accounts from file", accounts.Count);

            // Reached with an empty list when there is no worksheet, no header row or no required
            // columns; those cases are only logged as warnings.
            return QboAccountsParseResult.Success(accounts);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error parsing QBO accounts file: {FilePath}", filePath);
            return QboAccountsParseResult.Failed($"Parse error: {ex.Message}");
        }
    }

    private List<QboExportedAccountInfo> ParseFile(string filePath, CancellationToken cancellationToken)
    {
        var results = new List<QboExportedAccountInfo>();

        using var stream = File.OpenRead(filePath);
        using var reader = ExcelReaderFactory.CreateReader(stream);

        // Read as raw data (no headers)
        var conf = new ExcelDataSetConfiguration
        {
            ConfigureDataTable = _ => new ExcelDataTableConfiguration { UseHeaderRow = false }
        };

        // UseHeaderRow is false so the title and date rows above the headers stay as ordinary rows
        // that FindHeaderRow can scan.
        var dataSet = reader.AsDataSet(conf);

        if (dataSet.Tables.Count == 0)
        {
            _logger?.LogWarning("Excel file contains no worksheets");
            return results;
        }

        // Only the first worksheet is read; any others are ignored.
        var sheet = dataSet.Tables[0];

        // Find header row
        var headerRowIndex = FindHeaderRow(sheet);
        if (headerRowIndex < 0)
        {
            _logger?.LogWarning("Could not find header row in accounts file");
            return results;
        }

        // Build column index map
        var columnMap = BuildColumnMap(sheet.Rows[headerRowIndex]);
        if (!columnMap.ContainsKey(FullNameColumn) || !columnMap.ContainsKey(TypeColumn))
        {
            _logger?.LogWarning("Missing required columns (Full name, Type)");
            return results;
        }

        // Parse data rows (start after header)
        for (var i = headerRowIndex + 1; i < sheet.Rows.Count; i++)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var row = sheet.Rows[i];

            // Stop at TOTAL row or empty rows
            var firstCell = row[0]?.ToString()?.Trim();
            // Row 0 is tested rather than the Full name column. Empty cells come back as DBNull,
            // whose text is empty, so a blank line ends the loop and nothing after it is read.
            if (string.IsNullOrEmpty(firstCell) || firstCell.Equals("TOTAL", StringComparison.OrdinalIgnoreCase))
            {
                break;
            }

            // Rows lacking a name or type give null and are skipped without ending the loop.
            var account = ParseRow(row, columnMap);
            if (account != null)
            {
                results.Add(account);
            }
        }

        return results;
    }

    /// <summary>
    /// Validates whether a file conforms to QBO Account List format without full parsing.
    /// </summary>
    public QboFileValidationResult ValidateFormat(string filePath)
    {
        try
        {
            if (!File.Exists(filePath))
            {
                return QboFileValidationResult.Invalid($"File not found: {filePath}");
            }

            var extension = Path.GetExtension(filePath).ToLowerInvariant();
            // The extension is lowercased first, so ".XLSX" is accepted too.
            if (extension is not (".xlsx" or ".xls"))
            {
                return QboFileValidationResult.Invalid(
                    $"Invalid file type '{extension}'. Expected an Excel file (.xlsx or .xls).");
            }

            using var stream = File.OpenRead(filePath);
            using var reader = ExcelReaderFactory.CreateReader(stream);

            var conf = new ExcelDataSetConfiguration
            {
                ConfigureDataTable = _ => new ExcelDataTableConfiguration { UseHeaderRow = false }
            };

            var dataSet = reader.AsDataSet(conf);

            if (dataSet.Tables.Count == 0)
            {
                return QboFileValidationResult.Invalid("Excel file contains no worksheets.");
            }

            var sheet = dataSet.Tables[0];

            // Find header row
            var headerRowIndex = FindHeaderRow(sheet);
            if (headerRowIndex < 0)
            {
                return QboFileValidationResult.Invalid(
                    "This doesn't appear to be a QBO Account List export. " +
                    "Expected columns: 'Full name', 'Type', 'Detail type'. " +
                    "Please export the Account List from QuickBooks Online (Reports > Account List > Export to Excel).");
            }

            // Build column index map
            var columnMap = BuildColumnMap(sheet.Rows[headerRowIndex]);
            if (!columnMap.ContainsKey(FullNameColumn))
            {
                return QboFileValidationResult.Invalid(
                    "Missing required 'Full name' column. This file doesn't appear to be a QBO Account List export.");
            }

            if (!columnMap.ContainsKey(TypeColumn))
            {
                return QboFileValidationResult.Invalid(
                    "Missing required 'Type' column. This file doesn't appear to be a QBO Account List export.");
            }

            // Count data rows
            var dataRowCount = 0;
            // Same stop rule as ParseFile, but every row is counted even if its Full name or Type
            // cell is blank, so this count can exceed the number of accounts ParseAsync returns.
            for (var i = headerRowIndex + 1; i < sheet.Rows.Count; i++)
            {
                var row = sheet.Rows[i];
                var firstCell = row[0]?.ToString()?.Trim();
                if (string.IsNullOrEmpty(firstCell) || firstCell.Equals("TOTAL", StringComparison.OrdinalIgnoreCase))
                {
                    break;
                }
                dataRowCount++;
            }

            if (dataRowCount == 0)
            {
                return QboFileValidationResult.Invalid("File contains no account data.");
            }

            return QboFileValidationResult.Valid(dataRowCount, "Account List");
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error validating QBO accounts file: {FilePath}", filePath);
            return QboFileValidationResult.Invalid($"Could not read file: {ex.Message}");
        }
    }

    /// <summary>
    /// Scans at most the first ten rows and counts cells whose lowercased text contains any
    /// expected header as a substring; a row needs two or more such cells. For example, ["Full
    /// name","Type","Detail type"] gives 3 and is chosen, while a title cell such as "Account type
    /// list" gives only 1. Each cell counts once even if it contains several names. Returns -1 when
    /// no row qualifies.
    /// </summary>
    private int FindHeaderRow(DataTable table)
    {
        // Look for a row containing expected header values
        // QBO exports have a title row, date range row, then headers
        string[] expectedHeaders = ["full name", "type", "detail type"];

        // Math.Min keeps the scan within tables shorter than ten rows.
        for (var rowIndex = 0; rowIndex < Math.Min(10, table.Rows.Count); rowIndex++)
        {
            var row = table.Rows[rowIndex];
            var matchCount = 0;

            for (var colIndex = 0; colIndex < table.Columns.Count; colIndex++)
            {
                var cellValue = row[colIndex]?.ToString()?.Trim().ToLowerInvariant();
                if (!string.IsNullOrEmpty(cellValue) &&
                    expectedHeaders.Any(h => cellValue.Contains(h)))
                {
                    matchCount++;
                }
            }

            // If we found at least 2 expected headers, this is the header row
            if (matchCount >= 2)
            {
                return rowIndex;
            }
        }

        return -1;
    }

    /// <summary>
    /// Keys are trimmed header text, compared case-insensitively; blank headers are left out, and a
    /// repeated header keeps the last column index.
    /// </summary>
    private Dictionary<string, int> BuildColumnMap(DataRow headerRow)
    {
        var map = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        for (var i = 0; i < headerRow.Table.Columns.Count; i++)
        {
            var headerValue = headerRow[i]?.ToString()?.Trim();
            if (!string.IsNullOrEmpty(headerValue))
            {
                map[headerValue] = i;
            }
        }

        return map;
    }

    /// <summary>
    /// Returns null when the name or type is missing so the caller can skip the row.
    /// </summary>
    private QboExportedAccountInfo? ParseRow(DataRow row, Dictionary<string, int> columnMap)
    {
        var accountName = GetCellValue(row, columnMap, FullNameColumn);
        var qboType = GetCellValue(row, columnMap, TypeColumn);

        // Skip rows without account name or type
        if (string.IsNullOrWhiteSpace(accountName) || string.IsNullOrWhiteSpace(qboType))
        {
            return null;
        }

        var detailType = GetCellValue(row, columnMap, DetailTypeColumn);
        var description = GetCellValue(row, columnMap, DescriptionColumn);
        var balance = GetCellValue(row, columnMap, BalanceColumn);

        return new QboExportedAccountInfo
        {
            AccountName = accountName,
            QboType = qboType,
            DetailType = detailType,
            Description = description,
            Balance = ParseBalance(balance)
        };
    }

    /// <summary>
    /// Returns null when the column is not in the map, the index is past the row's items, the cell
    /// is null or DBNull, or the text is blank after trimming. Invariant-culture conversion keeps
    /// numeric cells in "1234.5" form for ParseBalance.
    /// </summary>
    private static string? GetCellValue(DataRow row, Dictionary<string, int> columnMap, string columnName)
    {
        if (!columnMap.TryGetValue(columnName, out var index))
        {
            return null;
        }

        if (index >= row.ItemArray.Length)
        {
            return null;
        }

        var value = row[index];
        if (value == null || value == DBNull.Value)
        {
            return null;
        }

        var stringValue = Convert.ToString(value, CultureInfo.InvariantCulture)?.Trim();
        return string.IsNullOrEmpty(stringValue) ? null : stringValue;
    }

    /// <summary>
    /// Strips "$" and thousands commas and turns accounting parentheses into a minus sign.
    /// "(1,234.50)" becomes "-1234.50", which parses to -1234.50. Text that still fails to parse
    /// gives null rather than zero.
    /// </summary>
    private static decimal? ParseBalance(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        // Remove currency symbols and parse
        var cleanValue = value
            .Replace("$", "")
            .Replace(",", "")
            .Replace("(", "-")  // Handle negative in parentheses
            .Replace(")", "")
            .Trim();

        // Parsing uses the invariant culture, matching the invariant cell text and the stripped
        // thousands commas.
        return decimal.TryParse(cleanValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var result) ? result : null;
    }
}
