using RenlaRa.Application.AI.Models;
using RenlaRa.Application.Import.DTOs;

namespace RenlaRa.Application.AI.Interfaces;

/// <summary>
/// Strategy for extracting transactions from a PDF statement.
/// Each implementation handles a specific extraction approach (template, AI, legacy).
/// </summary>
public interface IStatementExtractionStrategy
{
    string Name { get; }
    /// <summary>
    /// Strategies are tried in Priority order.
    /// </summary>
    int Priority { get; }
    /// <summary>
    /// Returns null when this strategy cannot handle the statement, so the next strategy is tried.
    /// </summary>
    Task<BankStatementParseResult?> TryExtractAsync(
        StatementExtractionContext context,
        CancellationToken ct = default);
}
