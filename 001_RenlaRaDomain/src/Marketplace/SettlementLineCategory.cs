/*
 * Classification of settlement lines; Unknown is 0, so it is the default value of an unset field.
 */
namespace RenlaRa.Domain.Marketplace;

public enum SettlementLineCategory
{
    Unknown = 0,
    Sales = 1,
    Fee = 2,
    Refund = 3,
    Tax = 4,
    Adjustment = 5,
    Transfer = 6,
    Reserve = 7,
    Advertising = 8,
    Shipping = 9,
    Subscription = 10
}
