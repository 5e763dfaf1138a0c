/*
 * Wraps a Guid as its own identifier type for investment transactions; New draws a random Guid,
 * and Empty wraps Guid.Empty.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Investments;

/// <summary>
/// Strongly-typed ID for InvestmentTransaction.
/// </summary>
public record InvestmentTransactionId : GuidStronglyTypedId
{
    public InvestmentTransactionId(Guid value) : base(value) { }

    public static InvestmentTransactionId New() => new(Guid.NewGuid());
    public static InvestmentTransactionId Empty => new(Guid.Empty);
    public static InvestmentTransactionId From(Guid value) => new(value);
}
