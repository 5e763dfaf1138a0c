namespace RenlaRa.Domain.Statements;

/// <summary>
/// Strongly typed ID for a Statement.
/// </summary>
public record StatementId : Common.GuidStronglyTypedId
{
    /// <summary>
    /// Initializes a new instance of the StatementId record.
    /// </summary>
    /// <param name="value">The underlying GUID value.</param>
    public StatementId(Guid value) : base(value)
    {
    }

    /// <summary>
    /// Creates a new StatementId with a random GUID.
    /// </summary>
    public static StatementId New() => new(Guid.NewGuid());
    
    /// <summary>
    /// Creates a StatementId from an existing GUID value.
    /// </summary>
    /// <param name="id">The GUID value.</param>
    public static StatementId From(Guid id) => new(id);
    
    /// <summary>
    /// Gets an empty StatementId (GUID.Empty).
    /// </summary>
    public static StatementId Empty => new(Guid.Empty);
}
