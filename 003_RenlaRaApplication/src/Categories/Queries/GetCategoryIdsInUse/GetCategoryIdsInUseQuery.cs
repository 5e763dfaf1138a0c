using RenlaRa.Application.Common;
using MediatR;

namespace RenlaRa.Application.Categories.Queries.GetCategoryIdsInUse;

/// <summary>
/// Query returning the ids of the categories that are in use.
/// </summary>
public record GetCategoryIdsInUseQuery : IQuery<HashSet<Guid>>;
