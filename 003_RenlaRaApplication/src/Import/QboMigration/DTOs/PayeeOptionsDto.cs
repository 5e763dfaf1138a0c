namespace RenlaRa.Application.Import.QboMigration.DTOs;

/// <summary>
/// DTO for payee extraction options in the migration wizard.
/// </summary>
public record PayeeOptionsDto
{
    /// <summary>
    /// Gets or sets whether to automatically create payees from QBO transaction data.
    /// </summary>
    public bool AutoCreatePayees { get; set; } = true;

    /// <summary>
    /// Gets or sets whether to associate payees with their most common category.
    /// </summary>
    public bool LinkPayeesToCategories { get; set; } = true;

    /// <summary>
    /// Gets the number of payees found in the QBO data.
    /// </summary>
    public int PayeeCount { get; init; }
}
