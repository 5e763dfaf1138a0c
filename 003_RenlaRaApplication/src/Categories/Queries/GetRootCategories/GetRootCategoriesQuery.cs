/*
 * Wraps an optional category type, which the handler uses to narrow the root categories it
 * returns.
 */
using MediatR;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Common;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Application.Categories.Queries.GetRootCategories;

public record GetRootCategoriesQuery(CategoryType? Type = null) : IQuery<IReadOnlyList<CategorySummaryDto>>;
