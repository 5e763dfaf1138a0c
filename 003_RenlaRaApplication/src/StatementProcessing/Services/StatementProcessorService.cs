/*
 * Routes a bank statement file by its lower-cased extension. PDFs go to the optional AI parser.
 * CSV, TXT, OFX, QFX, QBO and QIF go to the first injected file parser whose CanParse accepts the
 * extension, and any other extension yields a failed result. On the file-parser path the bytes are
 * parsed for transactions, the same stream is rewound for metadata extraction, and the transaction
 * count is filled in; when both balances are known, the balances are reconciled.
 * ProcessStatementAsync turns exceptions into failed results, while metadata extraction falls back
 * to an empty StatementMetadata.
 */
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.AI.Models;
using RenlaRa.Application.Import.DTOs;
using RenlaRa.Application.Import.Interfaces;
using RenlaRa.Application.StatementProcessing.Extensions;
using RenlaRa.Application.StatementProcessing.Interfaces;
using RenlaRa.Application.StatementProcessing.Models;
using System.Linq;

namespace RenlaRa.Application.StatementProcessing.Services;

/// <summary>
/// Service for processing bank statements from various file formats.
/// Uses AI for PDF statements and specialized parsers for CSV and other formats.
/// </summary>
public class StatementProcessorService : IStatementProcessor
{
    /// <summary>
    /// Null when no AI parser was supplied; in that case PDF processing returns a failed result and
    /// the AI availability queries answer false or null.
    /// </summary>
    private readonly IStatementAIParser? _statementAIParser;
    /// <summary>
    /// Searched in enumeration order by FindParser, so when two parsers accept the same extension
    /// the earlier one always handles it.
    /// </summary>
    private readonly IEnumerable<IFileParser> _fileParsers;
    private readonly ILogger<StatementProcessorService> _logger;

    /// <summary>
    /// Supported file extensions for statement processing.
    /// </summary>
    private static readonly string[] AllSupportedExtensions =
    {
        ".pdf",
        ".csv",
        ".txt",
        ".ofx",
        ".qfx",
        ".qbo",
        ".qif"
    };

    /// <summary>
    /// The AI parser defaults to null, so the service can be built with file parsers alone.
    /// </summary>
    public StatementProcessorService(
        ILogger<StatementProcessorService> logger,
        IEnumerable<IFileParser> fileParsers,
        IStatementAIParser? statementAIParser = null)
    {
        _logger = logger;
        _fileParsers = fileParsers;
        _statementAIParser = statementAIParser;
    }

    /// <inheritdoc />
    public IReadOnlyList<string> SupportedExtensions => AllSupportedExtensions;

    /// <inheritdoc />
    public bool IsSupported(string fileName)
    {
        // Lower-casing makes the check case-insensitive, so "Statement.QFX" matches ".qfx"; it
        // only checks the fixed list, not whether a parser is registered for that extension.
        var extension = Path.GetExtension(fileName).ToLowerInvariant();
        return AllSupportedExtensions.Contains(extension);
    }

    /// <inheritdoc />
    public async Task<StatementProcessingResult> ProcessStatementAsync(
        byte[] fileContent,
        string fileName,
        StatementProcessingOptions? options = null,
        CancellationToken ct = default)
    {
        var extension = Path.GetExtension(fileName).ToLowerInvariant();
        // Null options are replaced with defaults before dispatch.
        options ??= new StatementProcessingOptions();

        _logger.LogInformation(
            "Processing statement: {FileName} ({Size} bytes, type: {Extension})",
            fileName,
            fileContent.Length,
            extension);

        try
        {
            // The three file-parser arms call the same method. An unsupported extension is
            // reported with its leading dot, unlike the upper-case label built for parsed files.
            return extension switch
            {
                ".pdf" => await ProcessPdfAsync(fileContent, fileName, options, ct),
                ".csv" or ".txt" => await ProcessWithFileParserAsync(fileContent, fileName, extension, options, ct),
                ".ofx" or ".qfx" or ".qbo" => await ProcessWithFileParserAsync(fileContent, fileName, extension, options, ct),
                ".qif" => await ProcessWithFileParserAsync(fileContent, fileName, extension, options, ct),
                _ => StatementProcessingResult.Failed(
                    $"Unsupported file type: {extension}",
                    extension,
                    fileName)
            };
        }
        catch (Exception ex)
        {
            // Every exception, cancellation included, is logged and returned as a failed result
            // instead of propagating to the caller.
            _logger.LogError(ex, "Failed to process statement: {FileName}", fileName);
            return StatementProcessingResult.Failed(
                $"Error processing file: {ex.Message}",
                extension,
                fileName);
        }
    }

    /// <inheritdoc />
    public async Task<StatementMetadata?> ExtractMetadataAsync(
        byte[] fileContent,
        string fileName,
        CancellationToken ct = default)
    {
        var extension = Path.GetExtension(fileName).ToLowerInvariant();

        _logger.LogDebug("Extracting metadata from: {FileName}", fileName);

        try
        {
            // PDF metadata needs a full AI parse. Without an AI parser, this returns whatever
            // metadata the failed result carries.
            if (extension == ".pdf")
            {
                var result = await ProcessPdfAsync(fileContent, fileName, new StatementProcessingOptions(), ct);
                return result.Metadata;
            }

            var parser = FindParser(extension);
            // An extension no parser accepts gives an empty metadata object rather than null.
            if (parser == null)
                return new StatementMetadata();

            using var stream = new MemoryStream(fileContent);
            var metadata = await parser.ExtractMetadataAsync(stream, ct);
            return metadata.ToStatementMetadata();
        }
        catch (Exception ex)
        {
            // Failures are downgraded to a warning, so callers cannot tell a failed extraction
            // from a file with no metadata.
            _logger.LogWarning(ex, "Failed to extract metadata from: {FileName}", fileName);
            return new StatementMetadata();
        }
    }

    /// <inheritdoc />
    public async Task<bool> IsAIAvailableAsync(CancellationToken ct = default)
    {
        if (_statementAIParser == null)
            return false;

        return await _statementAIParser.IsAvailableAsync(ct);
    }

    /// <inheritdoc />
    public async Task<string?> GetActiveProviderNameAsync(CancellationToken ct = default)
    {
        if (_statementAIParser == null)
            return null;

        return await _statementAIParser.GetAvailableProviderNameAsync(ct);
    }

    /// <summary>
    /// Processes a PDF statement using AI.
    /// </summary>
    private async Task<StatementProcessingResult> ProcessPdfAsync(
        byte[] fileContent,
        string fileName,
        StatementProcessingOptions options,
        CancellationToken ct)
    {
        if (_statementAIParser == null)
        {
            // The format label here is "PDF", without a dot, matching the upper-case labels
            // produced for file-parser results.
            return StatementProcessingResult.Failed(
                "PDF parsing requires AI services but none are configured.",
                "PDF",
                fileName);
        }

        var result = await _statementAIParser.ParseStatementFromPdfAsync(fileContent, fileName, ct);
        return result.ToProcessingResult(fileName);
    }

    /// <summary>
    /// Processes a statement file using a registered file parser.
    /// </summary>
    private async Task<StatementProcessingResult> ProcessWithFileParserAsync(
        byte[] fileContent,
        string fileName,
        string extension,
        StatementProcessingOptions options,
        CancellationToken ct)
    {
        // A parser can still be missing for an extension that passed the switch, if no registered
        // parser's CanParse accepts it.
        var parser = FindParser(extension);
        if (parser == null)
        {
            return StatementProcessingResult.Failed(
                $"No parser available for file type: {extension}",
                extension,
                fileName);
        }

        _logger.LogDebug("Using parser: {ParserName} for {Extension}", parser.ParserName, extension);

        using var stream = new MemoryStream(fileContent);

        // Parse transactions
        var importOptions = new ImportOptionsDto();
        // Parsing uses default import options; the processing options passed in are not translated
        // into them.
        var parseResult = await parser.ParseAsync(stream, importOptions, ct);

        // Rewinds the shared stream so metadata extraction reads from the start rather than from
        // wherever ParseAsync left the position.
        stream.Position = 0;

        // Extract metadata
        var metadata = await parser.ExtractMetadataAsync(stream, ct);

        var transactions = parseResult.ToStatementTransactions();
        var baseResult = metadata.ToStatementMetadata();

        // Update transaction count
        var statementMetadata = baseResult with { TransactionCount = transactions.Count };

        // Validate balance if possible
        BalanceValidationResult? balanceValidation = null;
        // Reconciliation needs both balances; if either is missing, the validation result stays
        // null and the statement can still succeed.
        if (statementMetadata.BeginningBalance.HasValue && statementMetadata.EndingBalance.HasValue)
        {
            balanceValidation = ValidateBalance(
                statementMetadata.BeginningBalance.Value,
                statementMetadata.EndingBalance.Value,
                transactions);
        }

        // Check for parsing errors
        var failedTransactions = transactions.Where(t => !t.IsValid).ToList();
        // Fails only when at least one transaction exists and every one is invalid. With 3 of 5
        // invalid the result is successful and keeps all 5. With zero transactions the result
        // succeeds with an empty list.
        if (failedTransactions.Count > 0 && failedTransactions.Count == transactions.Count)
        {
            // Only the first invalid transaction's error is reported.
            var errorMessage = failedTransactions.FirstOrDefault()?.ValidationError ?? "Unknown error";
            return StatementProcessingResult.Failed(
                $"Failed to parse transactions: {errorMessage}",
                extension.TrimStart('.').ToUpperInvariant(),
                fileName);
        }

        // A fixed confidence is used for all file-parser results, whatever the individual
        // transactions' validity.
        var confidence = 1.0m; // File-based parsing is generally high confidence

        // The format label strips the dot and upper-cases the extension, so ".qif" becomes "QIF".
        return StatementProcessingResult.Successful(
            extension.TrimStart('.').ToUpperInvariant(),
            fileName,
            statementMetadata,
            transactions,
            confidence,
            parser.ParserName,
            0, // No AI tokens used
            balanceValidation);
    }

    /// <summary>
    /// Finds a registered parser for the given extension.
    /// </summary>
    private IFileParser? FindParser(string extension)
    {
        // Returns null when no parser accepts the extension.
        return _fileParsers.FirstOrDefault(p => p.CanParse(extension));
    }

    /// <summary>
    /// Validates that the beginning balance plus transactions equals ending balance.
    /// </summary>
    private static BalanceValidationResult ValidateBalance(
        decimal beginningBalance,
        decimal endingBalance,
        IReadOnlyList<StatementTransaction> transactions)
    {
        // Sum all valid transactions
        var transactionSum = transactions
            .Where(t => t.IsValid)
            .Sum(t => t.Amount);

        // Invalid transactions are left out of the sum. For example, a beginning balance of
        // 1000.00 with transactions +250.00 and -75.50 gives 1174.50.
        var calculatedEnding = beginningBalance + transactionSum;
        // The absolute value makes the check symmetric. Against a stated ending of 1174.51 the
        // difference is 0.01, which passes; 1174.52 gives 0.02, which fails.
        var difference = Math.Abs(calculatedEnding - endingBalance);
        // The tolerance is inclusive, because the comparison below uses less-than-or-equal.
        var tolerance = 0.01m; // Allow 1 cent tolerance for rounding

        if (difference <= tolerance)
        {
            return BalanceValidationResult.Pass(
                beginningBalance,
                endingBalance,
                calculatedEnding,
                tolerance);
        }

        // The :C format renders amounts in the current culture's currency style, so the message
        // text varies with the culture.
        return BalanceValidationResult.Fail(
            beginningBalance,
            endingBalance,
            calculatedEnding,
            tolerance,
            $"Balance mismatch: expected {endingBalance:C}, calculated {calculatedEnding:C} (difference: {difference:C})");
    }
}
