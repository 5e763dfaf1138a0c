using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Marketplace.DTOs;

namespace RenlaRa.Application.Marketplace.Queries.GetSettlementDetail;

/// <summary>
/// Query to get the detailed breakdown of a specific marketplace settlement.
/// </summary>
public record GetSettlementDetailQuery(Guid SettlementId) : IQuery<SettlementDetailDto>;
