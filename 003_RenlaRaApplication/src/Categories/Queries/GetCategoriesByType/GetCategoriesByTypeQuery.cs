/*
 * Defines the request for category summaries of one required category type.
 */
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Common;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Application.Categories.Queries.GetCategoriesByType;

public record GetCategoriesByTypeQuery(CategoryType Type) : IQuery<IReadOnlyList<CategorySummaryDto>>;
