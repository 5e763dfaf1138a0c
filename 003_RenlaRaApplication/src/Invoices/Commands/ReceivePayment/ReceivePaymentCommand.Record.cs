/*
 * Immutable command that carries a received customer payment, where it is deposited, and how it
 * splits across invoices and other deposit lines, and is answered with a ReceivePaymentResult.
 */
using RenlaRa.Application.Common;
using RenlaRa.Domain.Billing;

namespace RenlaRa.Application.Invoices.Commands.ReceivePayment;

/// <summary>
/// Record a payment received from a customer and apply it across one or more invoices.
/// </summary>
public record ReceivePaymentCommand : ICommand<ReceivePaymentResult>
{
    public Guid? CustomerId { get; init; }
    public decimal TotalAmount { get; init; }
    public DateTime PaymentDate { get; init; }
    public PaymentMethod Method { get; init; }
    public string? ReferenceNumber { get; init; }
    public string? Notes { get; init; }
    public ReceivePaymentTransactionOption TransactionOption { get; init; }
    public Guid? DepositAccountId { get; init; }
    public Guid? LinkedTransactionId { get; init; }
    /// <summary>
    /// Both lists default to an empty array, so a command built without setting them reads as empty
    /// instead of null.
    /// </summary>
    public IReadOnlyList<PaymentAllocation> Allocations { get; init; } = Array.Empty<PaymentAllocation>();
    public IReadOnlyList<OtherDepositLine> OtherLines { get; init; } = Array.Empty<OtherDepositLine>();
}
