namespace RenlaRa.Application.Import.QboMigration.DTOs;

/// <summary>
/// Action to take for a QBO account during migration.
/// </summary>
public enum AccountMappingAction
{
    /// <summary>
    /// Explicit values keep saved mappings stable, so these must not be renumbered.
    /// </summary>
    CreateNew = 0,
    MapToExisting = 1,
    Skip = 2
}
