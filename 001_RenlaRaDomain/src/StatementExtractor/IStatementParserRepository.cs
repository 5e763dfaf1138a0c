using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.StatementExtractor;

/// <summary>
/// Repository for StatementParser aggregate.
/// Provides querying and persistence operations.
/// </summary>
public interface IStatementParserRepository : IRepository<StatementParser, StatementParserId>
{
    /// <summary>
    /// Finds a parser by its fingerprint hash.
    /// </summary>
    Task<StatementParser?> GetByFingerprintAsync(
        string fingerprint,
        CancellationToken ct = default);

    /// <summary>
    /// Finds a usable parser (Production or Published) by fingerprint.
    /// </summary>
    Task<StatementParser?> GetProductionParserForFingerprintAsync(
        string fingerprint,
        CancellationToken ct = default);

    /// <summary>
    /// Gets all parsers that can be used for extraction (Production or Published status).
    /// </summary>
    Task<IEnumerable<StatementParser>> GetUsableAsync(CancellationToken ct = default);

    /// <summary>
    /// Checks if a parser exists for the given fingerprint.
    /// </summary>
    Task<bool> FingerprintExistsAsync(string fingerprint, CancellationToken ct = default);
}
