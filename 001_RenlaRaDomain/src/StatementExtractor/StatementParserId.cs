namespace RenlaRa.Domain.StatementExtractor;

/// <summary>
/// Strongly typed ID for a StatementParser.
/// </summary>
public record StatementParserId : Common.GuidStronglyTypedId
{
    /// <summary>
    /// Initializes a new instance of the StatementParserId record.
    /// </summary>
    /// <param name="value">The underlying GUID value.</param>
    public StatementParserId(Guid value) : base(value)
    {
    }

    /// <summary>
    /// Creates a new StatementParserId with a random GUID.
    /// </summary>
    public static StatementParserId New() => new(Guid.NewGuid());
    
    /// <summary>
    /// Creates a StatementParserId from an existing GUID value.
    /// </summary>
    /// <param name="id">The GUID value.</param>
    public static StatementParserId From(Guid id) => new(id);
    
    /// <summary>
    /// Gets an empty StatementParserId (GUID.Empty).
    /// </summary>
    public static StatementParserId Empty => new(Guid.Empty);
}
