/*
 * Gives payee patterns their own Guid-backed id record; New draws a fresh Guid and From wraps an
 * existing one.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Transactions;

/// <summary>
/// Strongly-typed identifier for a PayeePattern entity.
/// </summary>
public record PayeePatternId : GuidStronglyTypedId
{
    public PayeePatternId(Guid value) : base(value) { }

    public static PayeePatternId New() => new(Guid.NewGuid());

    /// <summary>
    /// Hides the base Empty so callers get a PayeePatternId.
    /// </summary>
    public new static PayeePatternId Empty => new(Guid.Empty);
    public static PayeePatternId From(Guid value) => new(value);
}
