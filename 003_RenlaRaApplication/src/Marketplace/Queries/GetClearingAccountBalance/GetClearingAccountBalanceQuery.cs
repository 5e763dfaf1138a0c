/*
 * Asks for the clearing account balance linked to one marketplace account; the result may be null.
 */
using RenlaRa.Application.Common;
using RenlaRa.Application.Marketplace.DTOs;

namespace RenlaRa.Application.Marketplace.Queries.GetClearingAccountBalance;

public record GetClearingAccountBalanceQuery(Guid MarketplaceAccountId) : IQuery<ClearingAccountBalanceDto?>;
