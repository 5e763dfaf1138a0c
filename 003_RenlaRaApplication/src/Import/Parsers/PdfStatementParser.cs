/*
 * Turns a PDF bank statement into transactions and account metadata by passing the raw bytes to an
 * IStatementAIParser. ParseAsync and ExtractMetadataAsync each copy the whole stream into memory
 * and run a fresh AI parse. Each stores the outcome in one instance field that GetLastParseResult
 * exposes, so the value reflects whichever call finished last, and concurrent calls on one
 * instance overwrite each other's stored result. A failed AI parse becomes a single Invalid row or
 * placeholder metadata rather than an exception.
 */
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.Import.DTOs;
using RenlaRa.Application.Import.Interfaces;

namespace RenlaRa.Application.Import.Parsers;

/// <summary>
/// Parser for bank statement PDFs that uses AI to extract transactions.
/// </summary>
public class PdfStatementParser : IFileParser
{
    private readonly IStatementAIParser _aiParser;

    // Store the last parse result for access by calling services
    private BankStatementParseResult? _lastParseResult;

    /// <summary>
    /// _lastParseResult starts null and stays null until one of the two parse methods completes its
    /// AI call.
    /// </summary>
    public PdfStatementParser(IStatementAIParser aiParser)
    {
        _aiParser = aiParser;
    }

    public string[] SupportedExtensions => [".pdf"];

    public string ParserName => "Bank Statement (PDF)";

    public string Description =>
        "AI-powered parser for bank statement PDFs. Extracts transactions, statement dates, " +
        "and balances from any bank's statement format. Cloud AI providers (Gemini, OpenAI) " +
        "recommended for best accuracy - local LLM may struggle with complex multi-page statements.";

    public bool CanParse(string extension)
    {
        return extension.Equals(".pdf", StringComparison.OrdinalIgnoreCase);
    }

    public async Task<IReadOnlyList<ParsedTransaction>> ParseAsync(
        Stream stream,
        ImportOptionsDto options,
        CancellationToken cancellationToken = default)
    {
        // Read PDF bytes
        using var memoryStream = new MemoryStream();
        // The AI parser takes a byte array, so the whole stream is buffered in memory first.
        await stream.CopyToAsync(memoryStream, cancellationToken);
        var pdfBytes = memoryStream.ToArray();

        // Parse using AI
        var result = await _aiParser.ParseStatementFromPdfAsync(pdfBytes, "import.pdf", cancellationToken);
        // The result is stored before the success check, so GetLastParseResult also returns failed
        // results along with their error message.
        _lastParseResult = result;

        if (!result.Success)
        {
            // A failure yields one Invalid row numbered 0, with a generic message when the
            // provider supplied none.
            return [ParsedTransaction.Invalid(0, result.ErrorMessage ?? "Failed to parse PDF statement.")];
        }

        // AI parser returns ParsedTransaction directly - no conversion needed
        return result.Transactions;
    }

    public async Task<ParsedFileMetadata> ExtractMetadataAsync(
        Stream stream,
        CancellationToken cancellationToken = default)
    {
        using var memoryStream = new MemoryStream();
        await stream.CopyToAsync(memoryStream, cancellationToken);
        var pdfBytes = memoryStream.ToArray();

        // Parse using AI to extract metadata
        var result = await _aiParser.ParseStatementFromPdfAsync(pdfBytes, "metadata.pdf", cancellationToken);
        // Metadata extraction runs a full AI parse of its own and does not reuse a result from an
        // earlier ParseAsync call.
        _lastParseResult = result;

        if (!result.Success)
        {
            // On failure only IsPdfStatement and a placeholder name are set, and every other field
            // keeps its default.
            return new ParsedFileMetadata
            {
                IsPdfStatement = true,
                SuggestedAccountName = "Bank Statement (Parse Failed)"
            };
        }

        // Build suggested account name from extracted info
        var suggestedAccountName = GenerateSuggestedAccountName(
            result.AccountType, result.BankName, result.AccountNumber);

        // TransactionCount is the number of transactions the AI returned. The confidence, provider
        // and balance validation fields are copied straight from the parse result.
        return new ParsedFileMetadata
        {
            AccountType = result.AccountType,
            AccountLast4 = result.AccountNumber,
            InstitutionName = result.BankName,
            StartDate = result.StatementStartDate,
            EndDate = result.StatementEndDate,
            BeginningBalance = result.BeginningBalance,
            EndingBalance = result.EndingBalance,
            TransactionCount = result.Transactions.Count,
            SuggestedAccountName = suggestedAccountName,
            IsPdfStatement = true,
            ParseConfidence = result.Confidence,
            ParserProviderName = result.ProviderName,
            BalanceValidationPassed = result.BalanceValidationPassed,
            CalculatedEndingBalance = result.CalculatedEndingBalance,
            ValidationWarning = result.ValidationWarning
        };
    }

    /// <summary>
    /// Gets the full parse result from the last ParseAsync or ExtractMetadataAsync call.
    /// Useful for accessing balance validation information.
    /// </summary>
    public BankStatementParseResult? GetLastParseResult() => _lastParseResult;

    /// <summary>
    /// Works like the OFX version, except that whitespace-only parts are skipped and the account
    /// number is cut to its last four here, so "12345678" gives "****5678". The fallback name is
    /// "Bank Statement Import".
    /// </summary>
    private static string GenerateSuggestedAccountName(string? accountType, string? bankName, string? accountNumber)
    {
        var parts = new List<string>();

        if (!string.IsNullOrWhiteSpace(bankName))
            parts.Add(bankName);

        if (!string.IsNullOrWhiteSpace(accountType))
            parts.Add(accountType);

        if (!string.IsNullOrWhiteSpace(accountNumber))
        {
            var last4 = accountNumber.Length > 4
                ? accountNumber[^4..]
                : accountNumber;
            parts.Add($"****{last4}");
        }

        return parts.Count > 0 ? string.Join(" ", parts) : "Bank Statement Import";
    }
}
