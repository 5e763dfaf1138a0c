namespace RenlaRa.Domain.Common;

/// <summary>
/// Base for identifiers backed by a Guid; each id type derives from it so ids of different
/// entities cannot be mixed up.
/// </summary>
public abstract record GuidStronglyTypedId : SingleValueObject<Guid>
{
    protected GuidStronglyTypedId(Guid Value) : base(Value) { }

    /// <summary>True for an id wrapping Guid.Empty, which marks an unset id.</summary>
    public bool IsEmpty => Value == Guid.Empty;

    /// <summary>The Guid alone, so an id prints as its value in every derived id type.</summary>
    public sealed override string ToString() => Value.ToString();
}
