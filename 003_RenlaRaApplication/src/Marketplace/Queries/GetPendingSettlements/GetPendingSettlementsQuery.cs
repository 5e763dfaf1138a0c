using RenlaRa.Application.Common;
using RenlaRa.Application.Marketplace.DTOs;

namespace RenlaRa.Application.Marketplace.Queries.GetPendingSettlements;

/// <summary>
/// Query to get all settlements pending reconciliation.
/// </summary>
/// <param name="MarketplaceAccountId">Optional filter by account.</param>
public record GetPendingSettlementsQuery(Guid? MarketplaceAccountId = null) : IQuery<IReadOnlyList<PendingSettlementDto>>;
