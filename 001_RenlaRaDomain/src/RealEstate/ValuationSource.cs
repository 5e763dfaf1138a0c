namespace RenlaRa.Domain.RealEstate;

/// <summary>
/// Represents a single valuation source (e.g., Zillow, Redfin, etc.).
/// </summary>
public record ValuationSource
{
    /// <summary>
    /// Gets the name of the source.
    /// </summary>
    public string SourceName { get; init; } = string.Empty;

    /// <summary>
    /// Gets the estimated value from this source.
    /// </summary>
    public decimal EstimatedValue { get; init; }

    /// <summary>
    /// Gets when the value was retrieved.
    /// </summary>
    public DateTime RetrievedAt { get; init; }
}
