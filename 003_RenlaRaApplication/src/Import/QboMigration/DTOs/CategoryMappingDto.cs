namespace RenlaRa.Application.Import.QboMigration.DTOs;

using RenlaRa.Domain.Categorization;

/// <summary>
/// DTO for category mapping configuration in the migration wizard.
/// </summary>
public record CategoryMappingDto
{
    /// <summary>
    /// Gets the QBO category name being mapped.
    /// </summary>
    public required string QboCategoryName { get; init; }

    /// <summary>
    /// Gets the category info from QBO.
    /// </summary>
    public required QboCategoryInfo CategoryInfo { get; init; }

    /// <summary>
    /// Gets or sets the action to take for this category.
    /// </summary>
    public CategoryMappingAction Action { get; set; }

    /// <summary>
    /// Gets or sets the existing category ID to map to (for MapToExisting action).
    /// </summary>
    public Guid? ExistingCategoryId { get; set; }

    /// <summary>
    /// Gets or sets the existing category name (for display).
    /// </summary>
    public string? ExistingCategoryName { get; set; }

    /// <summary>
    /// Gets or sets the new category name (for CreateNew action).
    /// </summary>
    public string NewCategoryName { get; set; } = "";

    /// <summary>
    /// Gets or sets the new category type (for CreateNew action).
    /// </summary>
    public CategoryType NewCategoryType { get; set; }

    /// <summary>
    /// Gets or sets whether this mapping was automatically applied.
    /// </summary>
    public bool IsAutoMatched { get; set; }
}
