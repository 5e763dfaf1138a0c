/*
 * Describes the outcome of reading a statement. Extracted carries raw text only, Parsed carries
 * structured transactions plus optional text, and Failed carries just an error message.
 */
using RenlaRa.Application.Reconciliation.Models;

namespace RenlaRa.Application.Reconciliation.Coordinators;

/// <summary>
/// Result of parsing a statement file.
/// </summary>
public class StatementParseResult
{
    public bool Success { get; set; }

    public string? ErrorMessage { get; set; }

    public string? ExtractedText { get; set; }

    public IReadOnlyList<ParsedStatementTransaction> ParsedTransactions { get; set; } =
        Array.Empty<ParsedStatementTransaction>();

    /// <summary>
    /// This is false for both Extracted and Failed results, because those leave the list empty;
    /// callers can use it to tell when only raw text is available.
    /// </summary>
    public bool HasParsedTransactions => ParsedTransactions.Count > 0;

    public static StatementParseResult Extracted(string text) =>
        new() { Success = true, ExtractedText = text };

    public static StatementParseResult Parsed(IReadOnlyList<ParsedStatementTransaction> transactions, string? extractedText = null) =>
        new() { Success = true, ParsedTransactions = transactions, ExtractedText = extractedText };

    public static StatementParseResult Failed(string error) =>
        new() { Success = false, ErrorMessage = error };
}
