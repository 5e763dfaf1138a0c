/*
 * Request carrying the raw Guid of the marketplace account to disconnect.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Commands.DisconnectMarketplaceAccount;

public record DisconnectMarketplaceAccountCommand(Guid MarketplaceAccountId) : ICommand;
