/*
 * Carries the caller's payment details for marking a bill paid. TransactionAccountId, CategoryId
 * and Payee feed the handler only when a transaction is created.
 */
using RenlaRa.Domain.Billing;

namespace RenlaRa.Application.Billing.DTOs;

public record MarkBillAsPaidRequest
{
    public required decimal ActualAmount { get; init; }
    /// <summary>
    /// Defaults to USD when the caller omits it.
    /// </summary>
    public string CurrencyCode { get; init; } = "USD";
    public required DateOnly PaidDate { get; init; }
    public required PaymentMethod Method { get; init; }
    public Guid? LinkedTransactionId { get; init; }
    public bool CreateTransaction { get; init; }
    public Guid? TransactionAccountId { get; init; }
    public Guid? CategoryId { get; init; }
    public string? Payee { get; init; }
    public string? Notes { get; init; }
}
