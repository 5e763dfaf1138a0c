namespace RenlaRa.Application.Import.QboMigration.DTOs;

/// <summary>
/// Progress information during QBO migration execution.
/// </summary>
public record MigrationProgressDto(
    MigrationPhase Phase,
    string Message,
    int Percentage,
    int CurrentItem,
    int TotalItems,
    string? CurrentItemName);
