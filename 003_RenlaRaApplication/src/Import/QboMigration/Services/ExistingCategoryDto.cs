using RenlaRa.Domain.Categorization;

namespace RenlaRa.Application.Import.QboMigration.Services;

/// <summary>
/// DTO for existing category (for mapping analysis)
/// </summary>
public record ExistingCategoryDto
{
    public Guid Id { get; init; }
    /// <summary>
    /// Every matching rule compares against this name, ignoring case.
    /// </summary>
    public required string Name { get; init; }
    public CategoryType Type { get; init; }
    public string? ParentName { get; init; }
}
