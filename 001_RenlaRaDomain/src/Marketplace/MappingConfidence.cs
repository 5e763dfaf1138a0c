/*
 * Levels of mapping certainty, numbered from 0 for Unmapped up to 3 for Manual.
 */
namespace RenlaRa.Domain.Marketplace;

public enum MappingConfidence
{
    Unmapped = 0,
    Suggested = 1,
    Auto = 2,
    Manual = 3
}
