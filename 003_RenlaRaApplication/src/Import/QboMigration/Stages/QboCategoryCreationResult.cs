using RenlaRa.Application.Import.QboMigration.DTOs;

namespace RenlaRa.Application.Import.QboMigration.Stages;

public record QboCategoryCreationResult
{
    /// <summary>
    /// maps a QBO account path to the RenlaRa category Guid
    /// </summary>
    public Dictionary<string, Guid> CategoryIdMap { get; init; } = new(StringComparer.OrdinalIgnoreCase);

    public IReadOnlyList<CreatedCategoryDto> CategoriesCreated { get; init; } = Array.Empty<CreatedCategoryDto>();
}
