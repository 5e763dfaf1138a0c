using MediatR;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.AI.Queries.GetUnusedCategoriesAfterRun;

/// <summary>
/// Returns the non-system categories that transactions were moved away from during the given
/// recategorization run and that no longer have any transactions.
/// </summary>
public record GetUnusedCategoriesAfterRunQuery(
    Guid RunId,
    IReadOnlySet<string>? ExcludedPrefixes = null)
    : IQuery<IReadOnlyList<UnusedCategoryDto>>;
