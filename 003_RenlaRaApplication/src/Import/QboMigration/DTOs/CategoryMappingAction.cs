namespace RenlaRa.Application.Import.QboMigration.DTOs;

/// <summary>
/// Action to take for a QBO category during migration.
/// </summary>
public enum CategoryMappingAction
{
    /// <summary>
    /// Create a new category with the QBO name and hierarchy.
    /// </summary>
    CreateNew = 0,

    /// <summary>
    /// Map to an existing category in the target database.
    /// </summary>
    MapToExisting = 1,

    /// <summary>
    /// Leave transactions uncategorized (or use AI categorization).
    /// </summary>
    LeaveUncategorized = 2,

    /// <summary>
    /// Use AI to determine the best category for transactions.
    /// </summary>
    UseAI = 3
}
