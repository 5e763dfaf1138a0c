using RenlaRa.Application.Common;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Commands.CreateMarketplaceAccount;

/// <summary>
/// Command to create a new marketplace account connection
/// </summary>
public record CreateMarketplaceAccountCommand(
    string Name,
    MarketplacePlatform Platform,
    string SellerId,
    string StoreUrl,
    string CurrencyCode,
    bool IsMarketplaceFacilitator = true,
    Guid? DefaultSalesAccountId = null
) : ICommand<Guid>;
