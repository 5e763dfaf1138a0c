/*
 * Maps each RateType to a display name, a default unit label and whether it takes a quantity, with
 * a fallback for any unlisted value.
 */
namespace RenlaRa.Domain.Services;



/// <summary>
/// Display and unit helpers for service rate types.
/// </summary>
public static class RateTypeExtensions
{
    /// <summary>
    /// Unlisted values show their enum member name.
    /// </summary>
    public static string ToDisplayName(this RateType rateType) => rateType switch
    {
        RateType.Hourly => "Hourly",
        RateType.Fixed => "Fixed Price",
        RateType.PerUnit => "Per Unit",
        _ => rateType.ToString()
    };

    public static string GetDefaultUnitLabel(this RateType rateType) => rateType switch
    {
        RateType.Hourly => "hour",
        RateType.Fixed => "flat",
        RateType.PerUnit => "each",
        _ => "unit"
    };

    /// <summary>
    /// Only Hourly and PerUnit take a quantity; Fixed and unlisted values do not.
    /// </summary>
    public static bool SupportsQuantity(this RateType rateType) => rateType switch
    {
        RateType.Hourly => true,
        RateType.Fixed => false,
        RateType.PerUnit => true,
        _ => false
    };
}
