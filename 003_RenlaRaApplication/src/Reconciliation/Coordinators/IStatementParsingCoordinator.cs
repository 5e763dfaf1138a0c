using RenlaRa.Application.Reconciliation.Models;

namespace RenlaRa.Application.Reconciliation.Coordinators;

/// <summary>
/// Coordinates statement parsing and matching operations.
/// </summary>
public interface IStatementParsingCoordinator
{
    /// <summary>
    /// Parses a statement file and returns structured transaction data.
    /// </summary>
    /// <param name="filePath">Path to the file.</param>
    /// <param name="contentType">Content type (text/csv, application/pdf).</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The parsed statement result.</returns>
    Task<StatementParseResult> ParseStatementFileAsync(
        string filePath,
        string contentType,
        CancellationToken ct = default);

    /// <summary>
    /// Parses statement content from bytes (for uploaded files).
    /// </summary>
    /// <param name="pdfBytes">The PDF file bytes.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The parsed statement result.</returns>
    Task<StatementParseResult> ParseStatementBytesAsync(
        byte[] pdfBytes,
        CancellationToken ct = default);

    /// <summary>
    /// Matches parsed statement transactions with existing register transactions.
    /// </summary>
    /// <param name="accountId">The account ID to match against.</param>
    /// <param name="statementTransactions">Parsed statement transactions.</param>
    /// <param name="startDate">Statement start date for filtering.</param>
    /// <param name="endDate">Statement end date for filtering.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Match results categorizing transactions.</returns>
    Task<StatementMatchResult> FindMatchesAsync(
        Guid accountId,
        IReadOnlyList<ParsedStatementTransaction> statementTransactions,
        DateOnly startDate,
        DateOnly endDate,
        CancellationToken ct = default);
}
