using RenlaRa.Application.Import.QboMigration.DTOs;
using RenlaRa.Application.Import.QboMigration.Services;

namespace RenlaRa.Application.Import.QboMigration.Stages;

/// <summary>
/// Stage 1: Creates financial accounts in RenlaRa from QBO account mappings.
/// Reads existing accounts once, matches against them, imports balances, and creates new accounts.
/// </summary>
public interface IQboAccountCreationStage
{
    /// <summary>
    /// Creates RenlaRa accounts from QBO account mappings.
    /// Reads from the QBO file, matches against existing accounts, and creates new ones as configured.
    /// </summary>
    Task<QboAccountCreationResult> CreateAccountsAsync(
        IReadOnlyList<AccountMappingDto> mappings,
        IProgress<MigrationProgressDto>? progress = null,
        CancellationToken ct = default);

    /// <summary>
    /// Attempts to find a matching existing account for a QBO account.
    /// Matching strategy: account number, then exact name, then fuzzy name.
    /// </summary>
    ExistingAccountDto? FindMatchingAccount(QboAccountInfo qboAccount, IReadOnlyList<ExistingAccountDto> existingAccounts);
}
