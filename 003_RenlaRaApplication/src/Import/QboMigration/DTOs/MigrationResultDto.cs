namespace RenlaRa.Application.Import.QboMigration.DTOs;

/// <summary>
/// Result of a complete QBO-to-RenlaRa migration.
/// </summary>
public record MigrationResultDto
{
    /// <summary>
    /// Whether the entire migration succeeded.
    /// </summary>
    public bool Success { get; init; }

    /// <summary>
    /// Total transactions imported across all accounts.
    /// </summary>
    public int TransactionsImported { get; init; }

    /// <summary>
    /// Total duplicates detected and skipped.
    /// </summary>
    public int DuplicatesSkipped { get; init; }

    /// <summary>
    /// Total errors encountered.
    /// </summary>
    public int ErrorCount { get; init; }

    /// <summary>
    /// Accounts created during migration.
    /// </summary>
    public IReadOnlyList<CreatedAccountDto> AccountsCreated { get; init; } = Array.Empty<CreatedAccountDto>();

    /// <summary>
    /// Categories created from split lines in QBO.
    /// </summary>
    public IReadOnlyList<CreatedCategoryDto> CategoriesCreated { get; init; } = Array.Empty<CreatedCategoryDto>();

    /// <summary>
    /// Number of payees created.
    /// </summary>
    public int PayeesCreated { get; init; }

    /// <summary>
    /// Detailed results per account.
    /// </summary>
    public IReadOnlyList<AccountImportResultDto> AccountResults { get; init; } = Array.Empty<AccountImportResultDto>();

    /// <summary>
    /// List of errors encountered during migration (if any).
    /// </summary>
    public IReadOnlyList<string> Errors { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Duration of the migration operation.
    /// </summary>
    public TimeSpan Duration { get; init; }
}

/// <summary>
/// An account that was created during migration.
/// </summary>
public record CreatedAccountDto
{
    /// <summary>
    /// The account ID.
    /// </summary>
    public Guid AccountId { get; init; }

    /// <summary>
    /// The account name.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// The account type.
    /// </summary>
    public Domain.Accounts.AccountType AccountType { get; init; }

    /// <summary>
    /// How many transactions were imported to this account.
    /// </summary>
    public int TransactionCount { get; init; }
}

/// <summary>
/// A category that was created during migration.
/// </summary>
public record CreatedCategoryDto
{
    /// <summary>
    /// The category ID.
    /// </summary>
    public Guid CategoryId { get; init; }

    /// <summary>
    /// The category name.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// The category type.
    /// </summary>
    public Domain.Categorization.CategoryType CategoryType { get; init; }
}

/// <summary>
/// Result of migrating a specific account.
/// </summary>
public record AccountImportResultDto
{
    /// <summary>
    /// Account name from the QBO export.
    /// </summary>
    public required string AccountName { get; init; }

    /// <summary>
    /// Account ID in RenlaRa.
    /// </summary>
    public Guid AccountId { get; init; }

    /// <summary>
    /// Whether this account was newly created during migration.
    /// </summary>
    public bool IsNewAccount { get; init; }

    /// <summary>
    /// Number of transactions imported for this account.
    /// </summary>
    public int TransactionsImported { get; init; }

    /// <summary>
    /// Number of duplicates skipped for this account.
    /// </summary>
    public int DuplicatesSkipped { get; init; }

    /// <summary>
    /// Number of errors for this account.
    /// </summary>
    public int Errors { get; init; }

    /// <summary>
    /// Final account balance after import.
    /// </summary>
    public decimal FinalBalance { get; init; }
}
