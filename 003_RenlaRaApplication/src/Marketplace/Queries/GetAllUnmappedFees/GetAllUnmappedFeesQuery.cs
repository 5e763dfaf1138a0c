/*
 * Parameterless query whose handler returns all unmapped settlement lines as DTOs.
 */
using RenlaRa.Application.Common;
using RenlaRa.Application.Marketplace.DTOs;

namespace RenlaRa.Application.Marketplace.Queries.GetAllUnmappedFees;

public record GetAllUnmappedFeesQuery() : IQuery<IReadOnlyList<UnmappedFeeDto>>;
