/*
 * Declares Guid-backed id records for transfer links and transfer patterns, in the same shape as
 * the other banking ids.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Banking;

/// <summary>
/// Strongly-typed ID for TransferLink entities.
/// </summary>
public record TransferLinkId : GuidStronglyTypedId
{
    public TransferLinkId(Guid value) : base(value) { }

    /// <summary>
    /// New creates a random id, Empty wraps Guid.Empty, and From wraps an existing Guid.
    /// </summary>
    public static TransferLinkId New() => new(Guid.NewGuid());
    public static TransferLinkId Empty => new(Guid.Empty);
    public static TransferLinkId From(Guid value) => new(value);
}

/// <summary>
/// Strongly-typed ID for TransferPattern entities.
/// </summary>
public record TransferPatternId : GuidStronglyTypedId
{
    public TransferPatternId(Guid value) : base(value) { }

    public static TransferPatternId New() => new(Guid.NewGuid());
    public static TransferPatternId Empty => new(Guid.Empty);
    public static TransferPatternId From(Guid value) => new(value);
}
