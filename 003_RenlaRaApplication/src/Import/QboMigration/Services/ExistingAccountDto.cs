namespace RenlaRa.Application.Import.QboMigration.Services;

/// <summary>
/// Represents an existing RenlaRa account for remapping dropdown selection.
/// </summary>
public record ExistingAccountDto
{
    /// <summary>
    /// The account's unique identifier.
    /// </summary>
    public Guid Id { get; init; }

    /// <summary>
    /// The account name as it appears in RenlaRa.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// The account type name (e.g., "Bank", "Credit Card", "Expense", "Income").
    /// </summary>
    public string AccountTypeName { get; init; } = "";
}
