/*
 * Holds a Guid as its own id type, made from a fresh random Guid, Guid.Empty, or a given value.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Tax;

public record CategoryScheduleCMappingId : GuidStronglyTypedId
{
    public CategoryScheduleCMappingId(Guid value) : base(value)
    {
    }

    public static CategoryScheduleCMappingId New() => new(Guid.NewGuid());
    /// <summary>
    /// The new modifier hides the inherited Empty, so this one returns this id type.
    /// </summary>
    public new static CategoryScheduleCMappingId Empty => new(Guid.Empty);
    public static CategoryScheduleCMappingId From(Guid value) => new(value);
}
