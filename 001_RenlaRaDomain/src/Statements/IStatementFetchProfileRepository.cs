/*
 * Declares storage for statement fetch profiles: lookup by id or by account, plus add, update and
 * delete.
 */
using RenlaRa.Domain.Accounts;

namespace RenlaRa.Domain.Statements;

/// <summary>
/// Repository for StatementFetchProfile aggregate.
/// </summary>
public interface IStatementFetchProfileRepository
{
    Task<StatementFetchProfile?> GetByIdAsync(StatementFetchProfileId id, CancellationToken ct = default);

    /// <summary>
    /// Returns one profile or null rather than a list for the account.
    /// </summary>
    Task<StatementFetchProfile?> GetByAccountAsync(AccountId accountId, CancellationToken ct = default);

    Task AddAsync(StatementFetchProfile profile, CancellationToken ct = default);

    Task UpdateAsync(StatementFetchProfile profile, CancellationToken ct = default);

    Task DeleteAsync(StatementFetchProfile profile, CancellationToken ct = default);
}
