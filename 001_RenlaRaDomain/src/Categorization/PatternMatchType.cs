namespace RenlaRa.Domain.Categorization;

/// <summary>
/// Defines how a payee pattern should be matched against raw bank descriptions.
/// Higher specificity eliminates cross-payee ambiguity.
/// </summary>
public enum PatternMatchType
{
    /// <summary>
    /// Raw description contains the pattern string.
    /// Example: pattern "WAL-MART" matches "WAL-MART #1234 ANYTOWN"
    /// </summary>
    Contains = 0,

    /// <summary>
    /// Raw description starts with the pattern string.
    /// Example: pattern "AMAZON" matches "AMAZON MARKETPLACE" but not "WWW.AMAZON.COM"
    /// </summary>
    StartsWith = 1,

    /// <summary>
    /// Raw description exactly equals the pattern string.
    /// Example: pattern "AMAZON PURCHASE" matches only "AMAZON PURCHASE", not "AMAZON PURCHASE REFUND"
    /// </summary>
    Equals = 2,

    /// <summary>
    /// Raw description ends with the pattern string.
    /// Example: pattern "#LIBRARY" matches "LIBRARY STORE #LIBRARY"
    /// </summary>
    EndsWith = 3
}
