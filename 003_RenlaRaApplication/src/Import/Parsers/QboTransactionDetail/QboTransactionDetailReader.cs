/*
 * Turns the first worksheet of a QuickBooks Online Transaction Detail by Account Excel export into
 * flat transaction rows, grouped account sections, or a validation verdict. Each entry point loads
 * the sheet with no header row and finds the header by scanning for the schema's identifier text.
 * It then remaps column positions from the header cells onto a copy of the caller's schema. The
 * row walk works as a small state machine: account text with no date opens a section, rows
 * starting with the total prefix are skipped, the final total marker ends the scan, and dated rows
 * under an open section become transactions. ValidateFormat repeats that walk only to count, and
 * every path shares the static cell, date and amount helpers.
 */
using System.Data;
using System.Globalization;
using ExcelDataReader;
using Microsoft.Extensions.Logging;

namespace RenlaRa.Application.Import.Parsers.QboTransactionDetail;

/// <summary>
/// Reads and parses QuickBooks Online "Transaction Detail by Account" Excel exports.
/// Supports both memorized and unmemorized report layouts.
/// </summary>
public class QboTransactionDetailReader
{
    /// <summary>
    /// Optional; every log call goes through ?. so a null logger only silences logging.
    /// </summary>
    private readonly ILogger? _logger;

    public QboTransactionDetailReader(ILogger? logger = null)
    {
        _logger = logger;
    }

    /// <summary>
    /// Reads transaction data from a Transaction Detail Excel stream.
    /// Returns flat list of all transactions with their account names.
    /// </summary>
    public List<QboTransactionDetailRow> ReadRows(
        Stream stream,
        QboTransactionDetailSchema schema)
    {
        var rows = new List<QboTransactionDetailRow>();

        // Rewinds so that a stream already read, for example by IsTransactionDetailFormat, is
        // parsed from its start; a non-seekable stream is read from wherever it currently stands.
        if (stream.CanSeek)
            stream.Position = 0;

        using var reader = ExcelReaderFactory.CreateReader(stream);
        // UseHeaderRow = false keeps every sheet row as a data row, including title lines above
        // the real header, so table row i is sheet row i + 1 and cells are addressed by index.
        var dataSet = reader.AsDataSet(new ExcelDataSetConfiguration
        {
            ConfigureDataTable = _ => new ExcelDataTableConfiguration { UseHeaderRow = false }
        });

        if (dataSet.Tables.Count == 0)
        {
            _logger?.LogWarning("Excel file contains no worksheets");
            return rows;
        }

        // Only the first worksheet is read; any further sheets are ignored.
        var table = dataSet.Tables[0];

        // Find header row
        var headerRowIndex = FindHeaderRow(table, schema);
        if (headerRowIndex < 0)
        {
            _logger?.LogWarning("Could not find header row in Transaction Detail file");
            return rows;
        }

        _logger?.LogDebug("Found header row at index {HeaderRowIndex}", headerRowIndex);

        // Auto-detect column positions from header row
        var headerRow = table.Rows[headerRowIndex];
        // The caller's schema supplies fallback positions; the detected copy replaces it for the
        // rest of this read.
        var detectedSchema = DetectColumnsFromHeader(headerRow, schema);
        if (detectedSchema == null)
        {
            _logger?.LogWarning("Could not detect column layout from header row");
            return rows;
        }
        schema = detectedSchema;
        _logger?.LogDebug(
            "Auto-detected column positions:\n{Report}",
            BuildColumnDetectionReport(headerRow, schema));

        // Holds the account of the most recent section header; dated rows before the first header
        // have no account and are dropped.
        string? currentAccountName = null;

        // Process rows after header
        for (int i = headerRowIndex + 1; i < table.Rows.Count; i++)
        {
            var dataRow = table.Rows[i];
            // For example, table index 5 is reported as row 6.
            var rowNumber = i + 1; // 1-based for error reporting

            // The checks below must keep this order. A total row has account text, and if its date
            // cell is empty it would otherwise pass the section-header test and replace the
            // current account with the total label.
            var accountNameCell = GetCellValueByIndex(dataRow, schema.AccountNameColumn);
            var transactionDateStr = GetCellValueByIndex(dataRow, schema.DateColumn);

            // Check for FINAL TOTAL marker
            if (transactionDateStr?.Equals(schema.FinalTotalMarker, StringComparison.OrdinalIgnoreCase) == true)
            {
                _logger?.LogDebug("Found final TOTAL row at row {Row}", rowNumber);
                // Nothing after the final marker is read, so footer lines below it never become
                // transactions.
                break;
            }

            // Check for account total row
            if (!string.IsNullOrWhiteSpace(accountNameCell) &&
                accountNameCell.StartsWith(schema.TotalForPrefix, StringComparison.OrdinalIgnoreCase))
            {
                _logger?.LogDebug("Found section total at row {Row}: {Total}", rowNumber, accountNameCell);
                continue;
            }

            // Account section header (account name with no date)
            if (!string.IsNullOrWhiteSpace(accountNameCell) && string.IsNullOrWhiteSpace(transactionDateStr))
            {
                // The trimmed name becomes the AccountName of the following transactions until the
                // next header; account text on a dated row does not change it.
                currentAccountName = accountNameCell.Trim();
                _logger?.LogDebug("Found account section at row {Row}: {Account}", rowNumber, currentAccountName);
                continue;
            }

            // Transaction row (has date and account context)
            if (!string.IsNullOrWhiteSpace(currentAccountName) &&
                !string.IsNullOrWhiteSpace(transactionDateStr))
            {
                // A date that neither parser accepts drops the row silently, with no error or log
                // entry.
                var date = ParseDate(transactionDateStr, schema.DateFormats);

                if (date.HasValue)
                {
                    // The sheet row number travels with the row so that GroupByAccount can keep
                    // sheet order among transactions on the same date.
                    var transaction = ParseTransactionRow(dataRow, rowNumber, currentAccountName, date.Value, schema);
                    if (transaction != null)
                        rows.Add(transaction);
                }
            }
        }

        _logger?.LogInformation("Read {Count} transactions from Transaction Detail file", rows.Count);
        return rows;
    }

    /// <summary>
    /// Reads transaction rows asynchronously.
    /// </summary>
    public async Task<List<QboTransactionDetailRow>> ReadRowsAsync(
        string filePath,
        QboTransactionDetailSchema schema,
        CancellationToken cancellationToken = default)
    {
        // The token only keeps Task.Run from starting the work; once ReadRows runs, the token is
        // not observed. The file stream is opened and disposed on the worker thread.
        return await Task.Run(() =>
        {
            using var fileStream = File.OpenRead(filePath);
            return ReadRows(fileStream, schema);
        }, cancellationToken);
    }

    /// <summary>
    /// Reads transaction data and groups it by account into sections (legacy shape).
    /// </summary>
    public List<QboTransactionDetailSection> ReadSections(
        Stream stream,
        QboTransactionDetailSchema schema)
    {
        // Sections are built after the full read, so the order inside a section comes from
        // GroupByAccount and not from sheet order.
        var rows = ReadRows(stream, schema);
        return GroupByAccount(rows);
    }

    /// <summary>
    /// Reads transaction sections asynchronously.
    /// </summary>
    public async Task<List<QboTransactionDetailSection>> ReadSectionsAsync(
        string filePath,
        QboTransactionDetailSchema schema,
        CancellationToken cancellationToken = default)
    {
        return await Task.Run(() =>
        {
            using var fileStream = File.OpenRead(filePath);
            return ReadSections(fileStream, schema);
        }, cancellationToken);
    }

    /// <summary>
    /// Groups a flat list of rows by AccountName, returning one section per unique account.
    /// </summary>
    public static List<QboTransactionDetailSection> GroupByAccount(IReadOnlyList<QboTransactionDetailRow> rows)
    {
        // Grouping ignores case, so "Checking" and "CHECKING" merge, and the section name is the
        // casing of the group's first row. Rows sort by date, with ties broken by sheet row;
        // sections sort by name with the default string comparer. Example: (Savings, row 12, later
        // date) and (savings, row 20, earlier date) give one section "Savings" holding row 20 and
        // then row 12.
        return rows
            .GroupBy(r => r.AccountName, StringComparer.OrdinalIgnoreCase)
            .Select(g => new QboTransactionDetailSection
            {
                AccountName = g.Key,
                Transactions = g.OrderBy(t => t.Date).ThenBy(t => t.RowNumber).ToList()
            })
            .OrderBy(s => s.AccountName)
            .ToList();
    }

    /// <summary>
    /// Validates that the Excel file matches the expected Transaction Detail format.
    /// </summary>
    public bool IsTransactionDetailFormat(Stream stream, QboTransactionDetailSchema schema)
    {
        // The stream is rewound here and again in finally, so a caller can pass the same stream
        // straight to ReadRows afterwards.
        if (stream.CanSeek)
            stream.Position = 0;

        try
        {
            using var reader = ExcelReaderFactory.CreateReader(stream);
            var dataSet = reader.AsDataSet(new ExcelDataSetConfiguration
            {
                ConfigureDataTable = _ => new ExcelDataTableConfiguration { UseHeaderRow = false }
            });

            if (dataSet.Tables.Count == 0)
                return false;

            var table = dataSet.Tables[0];

            // Look for header row
            var headerRowIndex = FindHeaderRow(table, schema);
            if (headerRowIndex >= 0)
            {
                var headerRow = table.Rows[headerRowIndex];
                // Uses the schema's configured BalanceColumn without running column detection, so
                // this passes only when a header containing "Balance" sits at that fixed index.
                var balanceHeader = GetCellValueByIndex(headerRow, schema.BalanceColumn);
                return balanceHeader?.Contains("Balance", StringComparison.OrdinalIgnoreCase) == true;
            }

            return false;
        }
        catch
        {
            // Any read failure, including a stream that is not Excel, is reported as false rather
            // than thrown.
            return false;
        }
        finally
        {
            if (stream.CanSeek)
                stream.Position = 0;
        }
    }

    /// <summary>
    /// Validates a Transaction Detail file and returns detailed validation results.
    /// </summary>
    public QboTransactionFileValidationResult ValidateFormat(
        string filePath,
        QboTransactionDetailSchema schema)
    {
        try
        {
            if (!File.Exists(filePath))
                return QboTransactionFileValidationResult.Invalid($"File not found: {filePath}");

            // The comparison ignores case, so "REPORT.XLSX" passes; the extension is checked
            // before the file is opened.
            var extension = Path.GetExtension(filePath).ToLowerInvariant();
            if (extension != ".xlsx" && extension != ".xls")
                return QboTransactionFileValidationResult.Invalid(
                    $"Invalid file type '{extension}'. Expected an Excel file (.xlsx or .xls).");

            using var fileStream = File.OpenRead(filePath);
            using var reader = ExcelReaderFactory.CreateReader(fileStream);
            var dataSet = reader.AsDataSet(new ExcelDataSetConfiguration
            {
                ConfigureDataTable = _ => new ExcelDataTableConfiguration { UseHeaderRow = false }
            });

            if (dataSet.Tables.Count == 0)
                return QboTransactionFileValidationResult.Invalid("Excel file contains no worksheets.");

            var table = dataSet.Tables[0];

            // Find header row
            var headerRowIndex = FindHeaderRow(table, schema);
            if (headerRowIndex < 0)
                return QboTransactionFileValidationResult.Invalid(
                    "This doesn't appear to be a QBO Transaction Detail by Account export. " +
                    "Expected 'Transaction date' column header. " +
                    "Please export from QuickBooks Online (Reports > Transaction Detail by Account > Export to Excel).");

            var headerRow = table.Rows[headerRowIndex];
            // Detection falls back to the base schema's positions for headers it does not find.
            // Date, Balance and Amount therefore fail below only when the base schema itself holds
            // a negative index. Cleared has no fallback and is -1 when its header is absent.
            var detectedSchema = DetectColumnsFromHeader(headerRow, schema);

            if (detectedSchema == null)
                return QboTransactionFileValidationResult.Invalid(
                    "Could not detect column layout from header row.");

            // The checks that follow run in the order Date, Balance, Amount, Cleared and stop at
            // the first failure; each error message ends with the detection report so the user can
            // see what was matched.
            _logger?.LogDebug(
                "Auto-detected column positions:\n{Report}",
                BuildColumnDetectionReport(headerRow, detectedSchema));

            // Check for all required columns
            if (detectedSchema.DateColumn < 0)
            {
                var report = BuildColumnDetectionReport(headerRow, detectedSchema);
                return QboTransactionFileValidationResult.Invalid(
                    $"Missing required 'Transaction date' column.\n\n{report}");
            }

            if (detectedSchema.BalanceColumn < 0)
            {
                var report = BuildColumnDetectionReport(headerRow, detectedSchema);
                return QboTransactionFileValidationResult.Invalid(
                    $"Missing required 'Balance' column. " +
                    $"This file doesn't appear to be a QBO Transaction Detail by Account export.\n\n{report}");
            }

            if (detectedSchema.AmountColumn < 0)
            {
                var report = BuildColumnDetectionReport(headerRow, detectedSchema);
                return QboTransactionFileValidationResult.Invalid(
                    $"Missing required 'Amount' column.\n\n{report}");
            }

            // Check for Cleared column (mandatory)
            if (!detectedSchema.HasClearedColumn)
            {
                var report = BuildColumnDetectionReport(headerRow, detectedSchema);
                return QboTransactionFileValidationResult.Invalid(
                    "Missing required 'Cleared' column. " +
                    "The reconciliation status (Cleared/Reconciled) must be included in the export to preserve your transaction history.\n\n" +
                    "To add the Cleared column:\n" +
                    "1. In QuickBooks Online, go to Reports > Transaction Detail by Account\n" +
                    "2. Click 'Customize' at the top right\n" +
                    "3. Go to the 'Columns' tab\n" +
                    "4. Check the 'Cleared' checkbox\n" +
                    "5. Click 'Run Report'\n" +
                    "6. Export to Excel again\n\n" +
                    $"{report}");
            }

            // Validate structure by scanning for transaction rows
            var warnings = new List<string>();
            // This scan mirrors the ReadRows walk but only counts, so both must change together if
            // validation and import are to agree on which rows are transactions.
            var transactionCount = 0;
            // Counts section header rows, not distinct names: an account whose header appears
            // twice is counted twice.
            var accountCount = 0;
            string? currentAccount = null;

            for (int i = headerRowIndex + 1; i < table.Rows.Count; i++)
            {
                var row = table.Rows[i];
                var accountNameCell = GetCellValueByIndex(row, detectedSchema.AccountNameColumn);
                var dateValue = GetCellValueByIndex(row, detectedSchema.DateColumn);

                // Check for FINAL TOTAL
                if (dateValue?.Equals(detectedSchema.FinalTotalMarker, StringComparison.OrdinalIgnoreCase) == true)
                    break;

                // Skip account total rows
                if (!string.IsNullOrWhiteSpace(accountNameCell) &&
                    accountNameCell.StartsWith(detectedSchema.TotalForPrefix, StringComparison.OrdinalIgnoreCase))
                    continue;

                // Account section header (account name with no date)
                if (!string.IsNullOrWhiteSpace(accountNameCell) && string.IsNullOrWhiteSpace(dateValue))
                {
                    currentAccount = accountNameCell.Trim();
                    accountCount++;
                    continue;
                }

                // Transaction row
                if (!string.IsNullOrWhiteSpace(currentAccount) &&
                    !string.IsNullOrWhiteSpace(dateValue))
                {
                    var date = ParseDate(dateValue, detectedSchema.DateFormats);

                    if (date.HasValue)
                    {
                        // A row counts as soon as its date parses; amount and the other cells are
                        // not checked here.
                        transactionCount++;
                    }
                }
            }

            if (transactionCount == 0)
                return QboTransactionFileValidationResult.Invalid(
                    "File contains no transaction data. Make sure the date range includes transactions.");

            // hasClearedColumn is passed as true because the Cleared check above has already
            // returned when the column is absent.
            return QboTransactionFileValidationResult.Valid(
                transactionCount,
                accountCount,
                hasClearedColumn: true,
                warnings,
                detectedSchema);
        }
        catch (Exception ex)
        {
            // Any exception, such as a locked or corrupt file, becomes an Invalid result carrying
            // the exception message instead of propagating.
            _logger?.LogError(ex, "Error validating QBO transaction file: {FilePath}", filePath);
            return QboTransactionFileValidationResult.Invalid($"Could not read file: {ex.Message}");
        }
    }

    #region Private Methods

    /// <summary>
    /// Checks at most the first 20 rows and every column. It returns the first row where any cell
    /// contains HeaderIdentifier, ignoring case, or -1 if none does, for example when the header
    /// sits on sheet row 21.
    /// </summary>
    private static int FindHeaderRow(DataTable table, QboTransactionDetailSchema schema)
    {
        for (int i = 0; i < Math.Min(20, table.Rows.Count); i++)
        {
            var row = table.Rows[i];
            for (int col = 0; col < row.Table.Columns.Count; col++)
            {
                var cellValue = GetCellValueByIndex(row, col);
                if (cellValue?.Contains(schema.HeaderIdentifier, StringComparison.OrdinalIgnoreCase) == true)
                    return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Patterns are tried in list order for each non-blank header cell. An exact match, ignoring
    /// case, sets the property and stops the search for that cell, replacing any earlier position.
    /// A substring match sets the property only if it is still unset and keeps going, so one cell
    /// can fill several properties. Example: with a pattern "Balance", "Open Balance" at index 6
    /// sets Balance to 6, and a later exact "Balance" at index 8 moves it to 8.
    /// </summary>
    public static QboTransactionDetailSchema? DetectColumnsFromHeader(
        DataRow headerRow,
        QboTransactionDetailSchema baseSchema)
    {
        var detectedPositions = new Dictionary<string, int>();

        for (int i = 0; i < headerRow.Table.Columns.Count; i++)
        {
            var headerValue = GetCellValueByIndex(headerRow, i);
            if (string.IsNullOrWhiteSpace(headerValue))
                continue;

            foreach (var (pattern, propertyName) in QboTransactionDetailSchema.ColumnHeaderPatterns)
            {
                if (headerValue.Equals(pattern, StringComparison.OrdinalIgnoreCase))
                {
                    detectedPositions[propertyName] = i;
                    break;
                }

                if (headerValue.Contains(pattern, StringComparison.OrdinalIgnoreCase) &&
                    !detectedPositions.ContainsKey(propertyName))
                {
                    detectedPositions[propertyName] = i;
                }
            }
        }

        // The with-expression copies the base schema and keeps AccountNameColumn, the markers and
        // the date formats. Undetected columns keep their base positions, except Cleared, which
        // becomes -1.
        var detected = baseSchema with
        {
            DateColumn = detectedPositions.GetValueOrDefault(nameof(QboTransactionDetailSchema.DateColumn), baseSchema.DateColumn),
            TransactionTypeColumn = detectedPositions.GetValueOrDefault(nameof(QboTransactionDetailSchema.TransactionTypeColumn), baseSchema.TransactionTypeColumn),
            CheckNumberColumn = detectedPositions.GetValueOrDefault(nameof(QboTransactionDetailSchema.CheckNumberColumn), baseSchema.CheckNumberColumn),
            PayeeColumn = detectedPositions.GetValueOrDefault(nameof(QboTransactionDetailSchema.PayeeColumn), baseSchema.PayeeColumn),
            MemoColumn = detectedPositions.GetValueOrDefault(nameof(QboTransactionDetailSchema.MemoColumn), baseSchema.MemoColumn),
            CategoryColumn = detectedPositions.GetValueOrDefault(nameof(QboTransactionDetailSchema.CategoryColumn), baseSchema.CategoryColumn),
            AmountColumn = detectedPositions.GetValueOrDefault(nameof(QboTransactionDetailSchema.AmountColumn), baseSchema.AmountColumn),
            BalanceColumn = detectedPositions.GetValueOrDefault(nameof(QboTransactionDetailSchema.BalanceColumn), baseSchema.BalanceColumn),
            ClearedColumn = detectedPositions.GetValueOrDefault(nameof(QboTransactionDetailSchema.ClearedColumn), -1)
        };

        return detected;
    }

    public static string BuildColumnDetectionReport(DataRow headerRow, QboTransactionDetailSchema detectedSchema)
    {
        // Used in debug logs and in the user-facing validation errors: it lists the nine schema
        // positions, then the non-blank header text of the first 15 columns for comparison.
        var lines = new List<string> { "Detected column positions:" };

        void AddColumnLine(string name, int index)
        {
            var letter = QboTransactionDetailSchema.GetColumnLetter(index);
            // A negative index means the column was not found and prints NOT FOUND instead of a
            // column letter.
            var status = index >= 0 ? $"Column {letter} (index {index})" : "NOT FOUND";
            lines.Add($"  • {name}: {status}");
        }

        AddColumnLine("Date", detectedSchema.DateColumn);
        AddColumnLine("Transaction Type", detectedSchema.TransactionTypeColumn);
        AddColumnLine("Check Number", detectedSchema.CheckNumberColumn);
        AddColumnLine("Payee/Name", detectedSchema.PayeeColumn);
        AddColumnLine("Memo", detectedSchema.MemoColumn);
        AddColumnLine("Category/Split", detectedSchema.CategoryColumn);
        AddColumnLine("Amount", detectedSchema.AmountColumn);
        AddColumnLine("Balance", detectedSchema.BalanceColumn);
        AddColumnLine("Cleared", detectedSchema.ClearedColumn);

        lines.Add("");
        lines.Add("Header row values found:");
        for (int i = 0; i < Math.Min(15, headerRow.Table.Columns.Count); i++)
        {
            var val = GetCellValueByIndex(headerRow, i);
            if (!string.IsNullOrWhiteSpace(val))
            {
                var letter = QboTransactionDetailSchema.GetColumnLetter(i);
                lines.Add($"  • Column {letter}: \"{val}\"");
            }
        }

        return string.Join("\n", lines);
    }

    /// <summary>
    /// Parses a transaction row into a <see cref="QboTransactionDetailRow"/>.
    /// </summary>
    private static QboTransactionDetailRow? ParseTransactionRow(
        DataRow dataRow,
        int rowNumber,
        string accountName,
        DateOnly date,
        QboTransactionDetailSchema schema)
    {
        // A negative or out-of-range index reads as null, so a missing optional column such as
        // Cleared comes through as an empty field.
        var transactionType = GetCellValueByIndex(dataRow, schema.TransactionTypeColumn);
        var checkNumber = GetCellValueByIndex(dataRow, schema.CheckNumberColumn);
        var payee = GetCellValueByIndex(dataRow, schema.PayeeColumn);
        var memo = GetCellValueByIndex(dataRow, schema.MemoColumn);
        var category = GetCellValueByIndex(dataRow, schema.CategoryColumn);
        var amountValue = GetCellValueByIndex(dataRow, schema.AmountColumn);
        var balanceValue = GetCellValueByIndex(dataRow, schema.BalanceColumn);
        var clearedValue = GetCellValueByIndex(dataRow, schema.ClearedColumn);

        // A blank or unparseable amount becomes 0, while a blank or unparseable balance stays
        // null.
        var amount = ParseDecimal(amountValue) ?? 0;
        var balance = ParseDecimal(balanceValue);

        return QboTransactionDetailRow.Create(
            accountName: accountName,
            date: date,
            rowNumber: rowNumber,
            transactionType: transactionType,
            checkNumber: checkNumber,
            payee: payee,
            memo: memo,
            category: category,
            amount: amount,
            runningBalance: balance,
            clearedStatus: clearedValue);
    }

    private static string? GetCellValueByIndex(DataRow row, int columnIndex)
    {
        // Out-of-range indexes, including -1 for undetected columns, return null instead of
        // throwing, so every caller can pass schema positions without checking them first.
        if (columnIndex < 0 || columnIndex >= row.Table.Columns.Count)
            return null;

        var value = row[columnIndex];
        if (value == null || value == DBNull.Value)
            return null;

        // Invariant culture gives typed cells stable text: a numeric cell 1234.5 becomes "1234.5",
        // and a date cell becomes month/day/year text with a time part, which ParseDate reads
        // back. Text that is blank after trimming becomes null, so the callers' IsNullOrWhiteSpace
        // tests only test whether a value is present.
        var stringValue = Convert.ToString(value, CultureInfo.InvariantCulture)?.Trim();
        return string.IsNullOrEmpty(stringValue) ? null : stringValue;
    }

    private static DateOnly? ParseDate(string? value, string[] formats)
    {
        if (string.IsNullOrWhiteSpace(value))
            return null;

        // Invariant parsing reads slash dates month first, so "03/04/2024" means the fourth day of
        // March. Any time part is dropped, and the schema's exact formats are tried only when this
        // general parse fails.
        if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var directDate))
            return DateOnly.FromDateTime(directDate);

        foreach (var format in formats)
        {
            if (DateOnly.TryParseExact(value, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result))
                return result;
        }

        return null;
    }

    private static decimal? ParseDecimal(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return null;

        // Parentheses mark negatives. Example: "$(1,234.50)" becomes "-1234.50" and parses to
        // -1234.50.
        var cleaned = value
            .Replace("$", "")
            .Replace(",", "")
            .Replace("(", "-")
            .Replace(")", "")
            .Trim();

        // NumberStyles.Any also accepts signs, spaces and exponents. Text that still fails, such
        // as "n/a", gives null.
        if (decimal.TryParse(cleaned, NumberStyles.Any, CultureInfo.InvariantCulture, out var result))
            return result;

        return null;
    }

    #endregion
}
