using RenlaRa.Application.Reconciliation.Models;

namespace RenlaRa.Application.Reconciliation.Services;

/// <summary>
/// Service for extracting text from bank statement documents.
/// Prepares statement content for AI analysis.
/// </summary>
public interface IStatementParserService
{
    /// <summary>
    /// Extracts text content from a PDF statement file.
    /// </summary>
    /// <param name="filePath">Path to the PDF file.</param>
    /// <param name="contentType">MIME type of the file.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The extracted text content, or null if extraction fails.</returns>
    Task<string?> ExtractTextAsync(string filePath, string contentType, CancellationToken cancellationToken = default);

    /// <summary>
    /// Extracts text content from PDF bytes directly.
    /// Used when receiving statement content from clients.
    /// </summary>
    /// <param name="pdfBytes">The PDF file bytes.</param>
    /// <returns>Extracted text content from all pages.</returns>
    string ExtractTextFromPdfBytes(byte[] pdfBytes);

    /// <summary>
    /// Attempts to parse a simple CSV bank export format.
    /// Handles common bank CSV formats with date, description, and amount columns.
    /// </summary>
    /// <param name="csvContent">Raw CSV content.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of parsed transactions, or empty list if format not recognized.</returns>
    Task<List<ParsedStatementTransaction>> TryParseSimpleCsvAsync(string csvContent, CancellationToken cancellationToken = default);
}
