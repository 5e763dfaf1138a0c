namespace RenlaRa.Application.Banking.DTOs;

/// <summary>
/// Indicates where a transaction suggestion originated from.
/// Used to determine if user decisions should be saved.
/// </summary>
public enum SuggestionSource
{
    /// <summary>No suggestion available</summary>
    None,

    /// <summary>From Account pattern/rule matching</summary>
    Rule,

    /// <summary>From categorization_mappings</summary>
    History,

    /// <summary>From NSI payee database</summary>
    NSI,

    /// <summary>From similar payee matching</summary>
    Similar,

    /// <summary>From AI/Cloud categorization</summary>
    AI,

    /// <summary>From AI with web enrichment</summary>
    WebEnriched,

    /// <summary>From Amazon order item category (highest confidence)</summary>
    AmazonCategory
}
