/*
 * Confidence levels of a valuation; Low is 0, the default of an unset value.
 */
namespace RenlaRa.Domain.RealEstate;

public enum ValuationConfidence
{
    Low = 0,
    Medium = 1,
    High = 2
}
