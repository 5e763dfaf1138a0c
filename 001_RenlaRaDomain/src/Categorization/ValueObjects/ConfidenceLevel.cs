namespace RenlaRa.Domain.Categorization.ValueObjects;

/// <summary>
/// Confidence level of a categorization suggestion.
/// </summary>
public enum ConfidenceLevel
{
    /// <summary>
    /// Values rise with confidence, so numeric comparisons order Low below High.
    /// </summary>
    Low = 0,
    Medium = 1,
    High = 2
}
