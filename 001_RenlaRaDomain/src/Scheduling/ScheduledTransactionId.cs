/*
 * Wraps a Guid as a scheduled transaction's identifier: New draws a random Guid, From keeps a
 * given one, and Empty wraps Guid.Empty.
 */
namespace RenlaRa.Domain.Scheduling;

using RenlaRa.Domain.Common;

/// <summary>
/// Strongly-typed ID for ScheduledTransaction.
/// </summary>
public record ScheduledTransactionId : GuidStronglyTypedId
{
    public ScheduledTransactionId(Guid value) : base(value) { }
    
    public static ScheduledTransactionId New() => new(Guid.NewGuid());
    /// <summary>
    /// Builds a new instance on every read.
    /// </summary>
    public static ScheduledTransactionId Empty => new(Guid.Empty);
    public static ScheduledTransactionId From(Guid value) => new(value);
}
