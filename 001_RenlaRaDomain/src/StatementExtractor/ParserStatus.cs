namespace RenlaRa.Domain.StatementExtractor;

/// <summary>
/// Lifecycle state of a parser.
/// </summary>
public enum ParserStatus
{
    /// <summary>Initial state - parser created but not tested.</summary>
    Draft = 0,

    /// <summary>Parser is being tested/evaluated.</summary>
    Testing = 1,

    /// <summary>Parser is ready for production use.</summary>
    Production = 2,

    /// <summary>Parser has been published (immutable).</summary>
    Published = 3,

    /// <summary>Published parser was rolled back to mark as deprecated.</summary>
    RolledBack = 4,

    /// <summary>Parser is no longer active.</summary>
    Deprecated = 5
}
