/*
 * Defines the request for one category's full detail by its raw Guid.
 */
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Categories.Queries.GetCategoryById;

public record GetCategoryByIdQuery(Guid Id) : IQuery<CategoryDto?>;
