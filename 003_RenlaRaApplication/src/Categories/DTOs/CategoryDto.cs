/*
 * Carries a category's full details as an immutable record: its identity and parent, its path, its
 * type and usage strings, its tax link and display settings, and counts of its children and
 * transactions.
 */
namespace RenlaRa.Application.Categories.DTOs;

public record CategoryDto
{
    public Guid Id { get; init; }
    /// <summary>
    /// Name, FullPath, Type and UsageType use null! so they read as non-null, but each stays null
    /// until an object initializer sets it.
    /// </summary>
    public string Name { get; init; } = null!;
    public Guid? ParentId { get; init; }
    public string? ParentName { get; init; }
    public string FullPath { get; init; } = null!;
    public string Type { get; init; } = null!;
    public string UsageType { get; init; } = null!;
    public Guid? TaxCategoryId { get; init; }
    public string? TaxCategoryName { get; init; }
    /// <summary>
    /// Stays at 100 unless an initializer sets another value.
    /// </summary>
    public decimal DeductiblePercent { get; init; } = 100m;
    public string? Icon { get; init; }
    public string? Color { get; init; }
    public bool IsSystem { get; init; }
    public bool IsHidden { get; init; }
    public int DisplayOrder { get; init; }
    public int ChildCount { get; init; }
    public int TransactionCount { get; init; }
    public DateTime CreatedAt { get; init; }
    public DateTime ModifiedAt { get; init; }
}
