/*
 * Immutable records describe a budget template as a tree: a template holds named groups, and each
 * group has a percentage and a list of category allocations.
 */
namespace RenlaRa.Application.Budgets.DTOs;

public record BudgetTemplateDto
{
    public string Id { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    /// <summary>
    /// The empty collection initializers here and below keep lists non-null when an initializer
    /// omits them.
    /// </summary>
    public IReadOnlyList<TemplateAllocationGroupDto> Groups { get; init; } = [];
}

public record TemplateAllocationGroupDto
{
    public string Name { get; init; } = string.Empty;
    public decimal Percentage { get; init; }
    public IReadOnlyList<TemplateAllocationDto> Allocations { get; init; } = [];
}

public record TemplateAllocationDto
{
    public string CategoryPattern { get; init; } = string.Empty;
    public IReadOnlyList<string> AlternativePatterns { get; init; } = [];
    public decimal PercentageOfGroup { get; init; }
    public decimal PercentageOfIncome { get; init; }
    public bool IsRequired { get; init; }
}
