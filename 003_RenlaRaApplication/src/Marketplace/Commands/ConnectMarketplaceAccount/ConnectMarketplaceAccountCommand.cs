/*
 * Carries raw credentials and an optional refresh token for connecting one existing marketplace
 * account.
 */
using MediatR;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Marketplace.Commands.ConnectMarketplaceAccount;

public record ConnectMarketplaceAccountCommand(
    Guid MarketplaceAccountId,
    string Credentials,
    string? RefreshToken = null
) : ICommand;
