using RenlaRa.Application.Import.DTOs;

namespace RenlaRa.Application.AI.Interfaces;

/// <summary>
/// Interface for AI-powered bank statement parsing.
/// </summary>
public interface IStatementAIParser
{
    /// <summary>
    /// Checks if AI parsing is available and configured.
    /// </summary>
    Task<bool> IsAvailableAsync(CancellationToken ct = default);

    /// <summary>
    /// Parses a bank statement from text already extracted from the document.
    /// </summary>
    /// <param name="extractedText">Extracted statement text.</param>
    /// <param name="ct">Cancellation token.</param>
    Task<BankStatementParseResult> ParseStatementAsync(
        string extractedText,
        CancellationToken ct = default);

    /// <summary>
    /// Parses a bank statement using AI with native PDF support.
    /// Sends the PDF directly to AI for processing.
    /// </summary>
    /// <param name="pdfBytes">Raw PDF bytes to send to AI.</param>
    /// <param name="filename">Original filename for context.</param>
    /// <param name="ct">Cancellation token.</param>
    Task<BankStatementParseResult> ParseStatementFromPdfAsync(
        byte[] pdfBytes,
        string filename,
        CancellationToken ct = default);

    /// <summary>
    /// Returns the name of the provider that would handle a statement parsing request,
    /// or null when no provider is available. Does not call the provider — safe for cache checks.
    /// </summary>
    Task<string?> GetAvailableProviderNameAsync(CancellationToken ct = default);
}
