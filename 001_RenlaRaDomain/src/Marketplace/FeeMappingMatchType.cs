/*
 * How a fee mapping matches text: exact, substring or regular expression, numbered 0 to 2.
 */
namespace RenlaRa.Domain.Marketplace;

public enum FeeMappingMatchType
{
    Exact = 0,
    Contains = 1,
    Regex = 2
}
