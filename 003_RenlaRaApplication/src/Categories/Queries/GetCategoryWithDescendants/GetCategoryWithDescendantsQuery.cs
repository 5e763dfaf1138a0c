using RenlaRa.Application.Common;

namespace RenlaRa.Application.Categories.Queries.GetCategoryWithDescendants;

/// <summary>
/// Query to get a category and all its descendants.
/// </summary>
public record GetCategoryWithDescendantsQuery(Guid Id) : IQuery<IReadOnlyList<Guid>>;
