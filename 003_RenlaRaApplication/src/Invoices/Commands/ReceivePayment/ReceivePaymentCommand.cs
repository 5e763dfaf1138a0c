using MediatR;

namespace RenlaRa.Application.Invoices.Commands.ReceivePayment;

/// <summary>
/// A single invoice allocation within a composite payment: how much
/// of the payment to apply to a given invoice.
/// </summary>
public record PaymentAllocation(Guid InvoiceId, decimal Amount);

/// <summary>
/// A single non-invoice deposit line: an amount with an optional
/// category and memo.
/// </summary>
public record OtherDepositLine(decimal Amount, Guid? CategoryId, string? Memo);

/// <summary>
/// Result returned by the receive-payment flow: the created payment ids
/// and, if any, the id of the related transaction.
/// </summary>
public record ReceivePaymentResult
{
    /// <summary>
    /// Defaults to an empty list, so callers get an empty result rather than null when no payments
    /// were created.
    /// </summary>
    public IReadOnlyList<Guid> PaymentIds { get; init; } = Array.Empty<Guid>();
    /// <summary>
    /// Null when the flow produced no related transaction.
    /// </summary>
    public Guid? TransactionId { get; init; }
}
