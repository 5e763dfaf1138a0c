using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Statements;

/// <summary>
/// Repository interface for Statement aggregate
/// </summary>
public interface IStatementRepository : IRepository<Statement, StatementId>
{
    /// <summary>
    /// Gets statements for an account ordered by date descending
    /// </summary>
    Task<IReadOnlyList<Statement>> GetByAccountAsync(AccountId accountId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the latest statement for an account
    /// </summary>
    Task<Statement?> GetLatestByAccountAsync(AccountId accountId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets statements within a date range for an account
    /// </summary>
    Task<IReadOnlyList<Statement>> GetByAccountAndDateRangeAsync(AccountId accountId, DateOnly startDate, DateOnly endDate, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a statement with its lines loaded
    /// </summary>
    Task<Statement?> GetWithLinesAsync(StatementId id, CancellationToken cancellationToken = default);
}
