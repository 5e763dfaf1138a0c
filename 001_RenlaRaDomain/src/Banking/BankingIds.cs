/*
 * Defines Guid-backed id records for linked bank accounts and for pending bank transactions.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Banking;

/// <summary>
/// Strongly-typed ID for LinkedBankAccount entities.
/// </summary>
public record LinkedBankAccountId : GuidStronglyTypedId
{
    public LinkedBankAccountId(Guid value) : base(value) { }

    /// <summary>
    /// New creates a random Guid, Empty wraps Guid.Empty, and From wraps an existing Guid without
    /// generating a new one.
    /// </summary>
    public static LinkedBankAccountId New() => new(Guid.NewGuid());
    public static LinkedBankAccountId Empty => new(Guid.Empty);
    public static LinkedBankAccountId From(Guid value) => new(value);
}

/// <summary>
/// Strongly-typed ID for PendingBankTransaction entities.
/// </summary>
public record PendingBankTransactionId : GuidStronglyTypedId
{
    public PendingBankTransactionId(Guid value) : base(value) { }

    public static PendingBankTransactionId New() => new(Guid.NewGuid());
    public static PendingBankTransactionId Empty => new(Guid.Empty);
    public static PendingBankTransactionId From(Guid value) => new(value);
}
