namespace RenlaRa.Domain.StatementExtractor;

/// <summary>
/// Strongly typed ID for a StatementParserVersion.
/// </summary>
public record StatementParserVersionId : Common.GuidStronglyTypedId
{
    /// <summary>
    /// Initializes a new instance of the StatementParserVersionId record.
    /// </summary>
    /// <param name="value">The underlying GUID value.</param>
    public StatementParserVersionId(Guid value) : base(value)
    {
    }

    /// <summary>
    /// Creates a new StatementParserVersionId with a random GUID.
    /// </summary>
    public static StatementParserVersionId New() => new(Guid.NewGuid());
    
    /// <summary>
    /// Creates a StatementParserVersionId from an existing GUID value.
    /// </summary>
    /// <param name="id">The GUID value.</param>
    public static StatementParserVersionId From(Guid id) => new(id);
    
    /// <summary>
    /// Gets an empty StatementParserVersionId (GUID.Empty).
    /// </summary>
    public static StatementParserVersionId Empty => new(Guid.Empty);
}
