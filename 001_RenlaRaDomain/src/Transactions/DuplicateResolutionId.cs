/*
 * Wraps a Guid in its own record type, so duplicate-resolution ids stay distinct from other id
 * types.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Transactions;

/// <summary>
/// Strongly-typed identifier for a DuplicateResolution entity.
/// </summary>
public record DuplicateResolutionId : GuidStronglyTypedId
{
    public DuplicateResolutionId(Guid value) : base(value) { }

    public static DuplicateResolutionId New() => new(Guid.NewGuid());

    /// <summary>
    /// Hides the base Empty so it returns this type.
    /// </summary>
    public new static DuplicateResolutionId Empty => new(Guid.Empty);
    public static DuplicateResolutionId From(Guid value) => new(value);
}
