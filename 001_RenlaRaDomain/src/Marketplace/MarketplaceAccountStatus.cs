/*
 * Account states; explicit numbers keep stored values stable if the members are reordered.
 */
namespace RenlaRa.Domain.Marketplace;

public enum MarketplaceAccountStatus
{
    Active = 0,
    Inactive = 1,
    Suspended = 2
}
