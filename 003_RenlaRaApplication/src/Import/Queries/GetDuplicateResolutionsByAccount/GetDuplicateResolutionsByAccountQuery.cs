/*
 * Request for every stored duplicate resolution that belongs to one account.
 */
using RenlaRa.Application.Common;
using RenlaRa.Application.Import.DTOs;

namespace RenlaRa.Application.Import.Queries.GetDuplicateResolutionsByAccount;

public record GetDuplicateResolutionsByAccountQuery(Guid AccountId) : IQuery<IReadOnlyList<DuplicateResolutionDto>>;
