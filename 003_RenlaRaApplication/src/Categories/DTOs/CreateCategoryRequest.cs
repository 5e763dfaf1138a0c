using RenlaRa.Domain.Categorization;

namespace RenlaRa.Application.Categories.DTOs;

public record CreateCategoryRequest
{
    public required string Name { get; init; }
    public Guid? ParentId { get; init; }
    public required CategoryType Type { get; init; }
    /// <summary>
    /// Omitting UsageType yields Either; Name and Type must be set, and a null ParentId leaves
    /// the category without a parent.
    /// </summary>
    public CategoryUsageType UsageType { get; init; } = CategoryUsageType.Either;
    public string? Icon { get; init; }
    public string? Color { get; init; }
}
