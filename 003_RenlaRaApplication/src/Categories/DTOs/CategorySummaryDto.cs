/*
 * Carries a reduced, immutable view of a category with its id, name, path, type, usage type, icon
 * and colour, and UsageType reads "Either" unless an initializer sets it.
 */
namespace RenlaRa.Application.Categories.DTOs;

public record CategorySummaryDto
{
    public Guid Id { get; init; }
    public string Name { get; init; } = null!;
    public string FullPath { get; init; } = null!;
    public string Type { get; init; } = null!;
    public string UsageType { get; init; } = "Either";
    public string? Icon { get; init; }
    public string? Color { get; init; }
}
