namespace RenlaRa.Domain.Common;

/// <summary>
/// Base class for single-value value objects.
/// Enables implicit conversion from value object to underlying value.
/// </summary>
public abstract record SingleValueObject<T> : ValueObject
{
    protected SingleValueObject(T Value)
    {
        this.Value = Value;
    }

    public T Value { get; init; }

    /// <summary>
    /// Returns an empty string when Value is null, so callers never get null from ToString.
    /// </summary>
    public override string ToString() => Value?.ToString() ?? string.Empty;

    /// <summary>
    /// Throws on a null value object, since the conversion reads Value without a check.
    /// </summary>
    public static implicit operator T(SingleValueObject<T> valueObject) => valueObject.Value;

    public void Deconstruct(out T Value)
    {
        Value = this.Value;
    }
}
