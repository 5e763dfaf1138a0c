namespace RenlaRa.Application.Import.QboMigration.DTOs;

using RenlaRa.Domain.Accounts;

/// <summary>
/// DTO for account mapping configuration in the migration wizard.
/// </summary>
public record AccountMappingDto
{
    /// <summary>
    /// Gets the QBO account name being mapped.
    /// </summary>
    public required string QboAccountName { get; init; }

    /// <summary>
    /// Gets the account info from QBO.
    /// </summary>
    public required QboAccountInfo AccountInfo { get; init; }

    /// <summary>
    /// Gets or sets whether this account is selected for import.
    /// </summary>
    public bool IsSelected { get; set; } = true;

    /// <summary>
    /// Gets or sets the action to take for this account.
    /// </summary>
    public AccountMappingAction Action { get; set; }

    /// <summary>
    /// Gets or sets the existing account ID to map to (for MapToExisting action).
    /// </summary>
    public Guid? ExistingAccountId { get; set; }

    /// <summary>
    /// Gets or sets the existing account name (for display).
    /// </summary>
    public string? ExistingAccountName { get; set; }

    /// <summary>
    /// Gets or sets the new account name (for CreateNew action).
    /// </summary>
    public string NewAccountName { get; set; } = "";

    /// <summary>
    /// Gets or sets the new account type (for CreateNew action).
    /// </summary>
    public AccountType NewAccountType { get; set; }

    /// <summary>
    /// Gets or sets the opening balance to use when creating a new account.
    /// </summary>
    public decimal OpeningBalance { get; set; }

    /// <summary>
    /// Gets or sets the date for the opening balance transaction.
    /// </summary>
    public DateOnly OpeningDate { get; set; } = DateOnly.FromDateTime(DateTime.Today);

    /// <summary>
    /// Gets or sets whether to flip the sign of transaction amounts.
    /// Useful when QBO transactions have opposite signs to RenlaRa conventions.
    /// </summary>
    public bool FlipSign { get; set; }

    /// <summary>
    /// Gets the estimated number of transactions to import.
    /// </summary>
    public int TransactionCountToImport { get; init; }
}
