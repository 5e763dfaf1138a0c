using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Common.Interfaces;

/// <summary>
/// A platform user code and the share of a combined settlement credited to it, as
/// <see cref="IUserCreditMappingService"/> saves and lists it.
/// </summary>
public record UserCreditMapping(
    Guid Id,
    MarketplacePlatform Platform,
    string UserCode,
    decimal CreditPercentage,
    decimal? CreditAmount);
