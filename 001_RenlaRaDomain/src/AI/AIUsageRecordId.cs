using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.AI;

/// <summary>
/// Strongly-typed ID for AIUsageRecord.
/// </summary>
public record AIUsageRecordId(Guid Value) : GuidStronglyTypedId(Value)
{
    /// <summary>
    /// Each call produces a new random ID; Empty wraps the all-zero Guid.
    /// </summary>
    public static AIUsageRecordId New() => new(Guid.NewGuid());
    public static AIUsageRecordId Empty => new(Guid.Empty);
}
