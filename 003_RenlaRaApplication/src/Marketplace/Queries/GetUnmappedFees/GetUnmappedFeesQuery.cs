using RenlaRa.Application.Common;
using RenlaRa.Application.Marketplace.DTOs;

namespace RenlaRa.Application.Marketplace.Queries.GetUnmappedFees;

/// <summary>Queries all unmapped settlement lines for a given settlement.</summary>
public record GetUnmappedFeesQuery(Guid SettlementId) : IQuery<IReadOnlyList<UnmappedFeeDto>>;
