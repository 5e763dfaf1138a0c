/*
 * Picks which date applies to marketplace records: the settlement date or the sale date.
 */
namespace RenlaRa.Domain.Marketplace;

public enum MarketplaceDateMode
{
    SettlementDate = 0,
    SaleDate = 1
}
