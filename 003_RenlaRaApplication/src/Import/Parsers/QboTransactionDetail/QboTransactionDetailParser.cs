/*
 * Turns a QBO Transaction Detail by Account spreadsheet export into import-ready transactions and
 * summary metadata. Reading the workbook is handed to QboTransactionDetailReader, which is created
 * fresh on each call with the shared logger and given the schema fixed at construction. ParseAsync
 * asks the reader for flat rows and maps each one to a ParsedTransaction. ExtractMetadataAsync
 * first checks the format, then asks for per-account sections and combines them. A row that fails
 * mapping becomes an invalid entry rather than stopping the file; a reader failure is rethrown
 * wrapped in ParseAsync but returned as a warning in ExtractMetadataAsync.
 */
using RenlaRa.Application.Import.DTOs;
using RenlaRa.Application.Import.Interfaces;
using Microsoft.Extensions.Logging;

namespace RenlaRa.Application.Import.Parsers.QboTransactionDetail;

public class QboTransactionDetailParser : IFileParser
{
    private readonly ILogger<QboTransactionDetailParser> _logger;
    private readonly QboTransactionDetailSchema _schema;

    public QboTransactionDetailParser(ILogger<QboTransactionDetailParser> logger)
    {
        _logger = logger;
        // The schema is always the default one; the constructor offers no way to supply another.
        _schema = QboTransactionDetailSchema.Default;
    }

    public string ParserName => "QBO Transaction Detail";
    
    public string[] SupportedExtensions => [".xlsx", ".xls"];

    public string Description =>
        "Parses QuickBooks Online Transaction Detail by Account exports. Use this for migrating from QuickBooks to OtterLedger. Export the report as Excel (.xlsx) with all accounts selected.";

    public bool CanParse(string extension)
    {
        // Case is ignored, so ".XLSX" is accepted as well as ".xlsx".
        return SupportedExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase);
    }

    public async Task<IReadOnlyList<ParsedTransaction>> ParseAsync(
        Stream stream,
        ImportOptionsDto options,
        CancellationToken cancellationToken = default)
    {
        var results = new List<ParsedTransaction>();
        
        try
        {
            var reader = new QboTransactionDetailReader(_logger);
            // The synchronous workbook read runs on a pool thread. The token only prevents the
            // task from starting; once ReadRows is running, this code does not observe
            // cancellation.
            var rows = await Task.Run(() => reader.ReadRows(stream, _schema), cancellationToken);
            
            _logger.LogInformation("Parsing {Count} transaction rows from Transaction Detail file", rows.Count);

            // Convert rows to ParseTransaction objects
            foreach (var row in rows)
            {
                // Cancellation is checked once per row. Because the outer catch wraps every
                // exception, a cancelled parse surfaces as InvalidOperationException rather than
                // OperationCanceledException.
                cancellationToken.ThrowIfCancellationRequested();
                
                try
                {
                    var parsed = ConvertToParseTransaction(row);
                    results.Add(parsed);
                }
                catch (Exception ex)
                {
                    // A row that throws during mapping is kept as an invalid entry under its row
                    // number, so the output has one entry per reader row and failed rows stay
                    // visible.
                    _logger.LogWarning(ex, "Error parsing row {Row}", row.RowNumber);
                    results.Add(ParsedTransaction.Invalid(row.RowNumber, "Parse error: " + ex.Message));
                }
            }

            return results;
        }
        catch (Exception ex)
        {
            // Every failure, including reader errors and cancellation, is rethrown with the
            // original exception as InnerException.
            throw new InvalidOperationException("Error parsing Transaction Detail file", ex);
        }
    }

    public async Task<ParsedFileMetadata> ExtractMetadataAsync(
        Stream stream,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var reader = new QboTransactionDetailReader(_logger);
            
            // Check format
            if (!reader.IsTransactionDetailFormat(stream, _schema))
            {
                // A file that fails the format check yields zero transactions and a warning
                // instead of an exception, so the caller can show the message in place of
                // metadata.
                return new ParsedFileMetadata
                {
                    TransactionCount = 0,
                    ValidationWarning = "File does not appear to be a QBO Transaction Detail export"
                };
            }

            // Read all sections
            var sections = await Task.Run(() => reader.ReadSections(stream, _schema), cancellationToken);
            
            // An export with no sections is reported as empty before any dates or balances are
            // computed.
            if (sections.Count == 0)
            {
                return new ParsedFileMetadata
                {
                    TransactionCount = 0,
                    ValidationWarning = "No transactions found in file"
                };
            }

            // Get all transactions across sections
            var allTransactions = sections.SelectMany(s => s.Transactions).ToList();
            var totalCount = allTransactions.Count;

            // Calculate date range
            var minDate = allTransactions.MinBy(t => t.Date)?.Date;
            // The date range spans every account, not one section. The ending balance that follows
            // sums FinalBalance only over sections that have one; for example, sections ending at
            // 1200.00 and -300.00 plus one without a balance give 900.00.
            var maxDate = allTransactions.MaxBy(t => t.Date)?.Date;

            // Calculate total ending balance from all sections with final balance
            decimal totalEndingBalance = sections
                .Where(s => s.FinalBalance.HasValue)
                .Sum(s => s.FinalBalance!.Value);

            // Get account info
            var sectionCount = sections.Count;
            var firstSection = sections.FirstOrDefault();
            // With two or more sections, the account type and suggested name become generic; for
            // example, three sections give "QBO Import (3 accounts)". With one section, both use
            // that section's account name.
            var accountType = sectionCount > 1 ? "Multiple Accounts" : firstSection?.AccountName;

            // Currency and institution are fixed values, not read from the file.
            return new ParsedFileMetadata
            {
                AccountType = accountType,
                SuggestedAccountName = sectionCount > 1 ? $"QBO Import ({sectionCount} accounts)" : firstSection?.AccountName,
                StartDate = minDate,
                EndDate = maxDate,
                TransactionCount = totalCount,
                EndingBalance = totalEndingBalance,
                Currency = "USD",
                InstitutionName = "QuickBooks Online"
            };
        }
        catch (Exception ex)
        {
            // Metadata extraction does not throw: exceptions are logged and returned as a warning
            // with zero transactions.
            _logger.LogError(ex, "Error extracting metadata from Transaction Detail file");
            return new ParsedFileMetadata
            {
                TransactionCount = 0,
                ValidationWarning = $"Error analyzing file: {ex.Message}"
            };
        }
    }

    /// <summary>
    /// Maps one reader row to a valid ParsedTransaction. If TransactionType contains "Transfer" in
    /// any case and Category is not blank, Category becomes transferAccountName and categoryPath
    /// stays null. Otherwise Category goes to categoryPath unchanged. A transfer row with a blank
    /// Category is still flagged as a transfer but carries neither value, and a null Payee becomes
    /// an empty string.
    /// </summary>
    private ParsedTransaction ConvertToParseTransaction(QboTransactionDetailRow row)
    {
        // Determine if this is a transfer based on transaction type
        bool isTransfer = row.TransactionType?.Contains("Transfer", StringComparison.OrdinalIgnoreCase) ?? false;

        // For transfers, the Category column may contain the other account name
        string? category = null;
        string? transferAccountName = null;

        if (isTransfer && !string.IsNullOrWhiteSpace(row.Category))
        {
            // QBO transfer rows may have the transfer account in Category
            transferAccountName = row.Category;
        }
        else
        {
            category = row.Category;
        }

        // Generate a deterministic import ID for deduplication
        var importId = GenerateImportId(row);

        return ParsedTransaction.Valid(
            rowNumber: row.RowNumber,
            date: row.Date,
            amount: row.Amount,
            payee: row.Payee ?? "",  // QBO uses Payee as description
            memo: row.Memo,  // Memo can serve as extended payee info
            checkNumber: row.CheckNumber,
            importId: importId,
            transactionType: row.TransactionType,
            categoryPath: category,
            isTransfer: isTransfer,
            transferAccountName: transferAccountName,
            accountName: row.AccountName,
            clearedStatus: row.ClearedStatus
        );
    }

    /// <summary>
    /// Generate a unique import ID from transaction attributes.
    /// Used for deduplication during re-imports.
    /// </summary>
    private static string GenerateImportId(QboTransactionDetailRow row)
    {
        // Create composite key from multiple attributes
        var parts = new[]
        {
            row.AccountName,
            row.Date.ToString("yyyyMMdd"),
            row.RowNumber.ToString(),
            row.Amount.ToString("F2"),
            row.Payee ?? "",
            row.CheckNumber ?? ""
        };

        // The key is the fields joined with pipes in plain text, not a hash; for example,
        // "Checking|<yyyyMMdd>|12|-45.50|Grocer|" for a row with no check number. Because
        // RowNumber is part of the key, the same transaction at a different row position gets a
        // different ID.
        return string.Join("|", parts);
    }
}
