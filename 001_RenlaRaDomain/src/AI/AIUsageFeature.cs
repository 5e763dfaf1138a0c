namespace RenlaRa.Domain.AI;

/// <summary>
/// The feature that triggered an AI API call.
/// </summary>
public enum AIUsageFeature
{
    /// <summary>Transaction categorization.</summary>
    Categorization,

    /// <summary>Batch transaction categorization.</summary>
    BatchCategorization,

    /// <summary>Chat conversation.</summary>
    Chat,

    /// <summary>Natural language bookkeeping query.</summary>
    NaturalLanguageQuery,

    /// <summary>Bank statement parsing.</summary>
    StatementParsing,

    /// <summary>Other / uncategorized AI call.</summary>
    Other,
}
