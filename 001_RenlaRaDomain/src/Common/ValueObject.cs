namespace RenlaRa.Domain.Common;

/// <summary>
/// Base for value objects. Value objects are records, so equality compares their values
/// member by member.
/// </summary>
public abstract record ValueObject
{
    /// <summary>
    /// Checks the value's invariants; a value object that has some overrides this and calls it
    /// from its constructor.
    /// </summary>
    protected virtual void Validate() { }
}
