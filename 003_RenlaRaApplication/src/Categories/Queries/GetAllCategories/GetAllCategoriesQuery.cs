/*
 * Defines the request for a category summary list, with optional filters for hidden categories,
 * category type and usage type.
 */
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Common;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Application.Categories.Queries.GetAllCategories;

public record GetAllCategoriesQuery(
    bool IncludeHidden = false,
    CategoryType? Type = null,
    CategoryUsageType? UsageType = null
) : IQuery<IReadOnlyList<CategorySummaryDto>>;
