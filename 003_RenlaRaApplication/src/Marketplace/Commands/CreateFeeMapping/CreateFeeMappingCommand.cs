/*
 * Requests a user fee-mapping rule that maps a marketplace key to a category; matching defaults to
 * Contains and auto-approval to true.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Commands.CreateFeeMapping;

public record CreateFeeMappingCommand(
    string MarketplaceKey,
    Guid TargetCategoryId,
    SettlementLineCategory LineCategory,
    FeeMappingMatchType MatchType = FeeMappingMatchType.Contains,
    MarketplacePlatform? Platform = null,
    bool AutoApprove = true
) : ICommand<Guid>;
