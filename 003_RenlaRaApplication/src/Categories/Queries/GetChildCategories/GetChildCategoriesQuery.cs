using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Categories.Queries.GetChildCategories;

/// <summary>
/// Query to get child categories of a specific parent.
/// </summary>
public record GetChildCategoriesQuery(Guid ParentId) : IQuery<IReadOnlyList<CategorySummaryDto>>;
