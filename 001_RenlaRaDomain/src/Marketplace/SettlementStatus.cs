/*
 * Processing states of an imported settlement, from Imported through mapping to Reconciled, or
 * Failed.
 */
namespace RenlaRa.Domain.Marketplace;

public enum SettlementStatus
{
    Imported = 0,
    PartiallyMapped = 1,
    FullyMapped = 2,
    Reconciled = 3,
    Failed = 4
}
