/*
 * Request naming, by its raw Guid, the marketplace account to delete.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Commands.DeleteMarketplaceAccount;

public record DeleteMarketplaceAccountCommand(Guid MarketplaceAccountId) : ICommand;
