using RenlaRa.Domain.Categorization;

namespace RenlaRa.Application.Categories.DTOs;

/// <summary>
/// Partial edit of a category: every property is nullable, so null means the field is not sent, and
/// there is no way to clear a field by sending null.
/// </summary>
public record UpdateCategoryRequest
{
    /// <summary>Display name for the category.</summary>
    public string? Name { get; init; }

    /// <summary>Whether this category represents income or expenses.</summary>
    public CategoryType? Type { get; init; }

    /// <summary>Icon identifier.</summary>
    public string? Icon { get; init; }

    /// <summary>Hex colour code.</summary>
    public string? Color { get; init; }

    /// <summary>Usage purpose of the category.</summary>
    public CategoryUsageType? UsageType { get; init; }

    /// <summary>Sort order for the category list in the UI.</summary>
    public int? DisplayOrder { get; init; }

    /// <summary>When true, the category is hidden from selection UIs but not deleted.</summary>
    public bool? IsHidden { get; init; }

    /// <summary>ID of the tax category this category maps to for tax reporting.</summary>
    public Guid? TaxCategoryId { get; init; }

    /// <summary>
    /// Percentage of transactions in this category that are tax deductible,
    /// allowing for a more granular weighting for deductions.
    /// </summary>
    public decimal? DeductiblePercent { get; init; }
}
