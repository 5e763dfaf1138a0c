/*
 * Immutable record for one recorded bill payment: the reminder it settles, due and paid dates,
 * amount, method and an optional linked transaction, plus the lateness fields set by whoever
 * builds it.
 */
using RenlaRa.Domain.Billing;

namespace RenlaRa.Application.Billing.DTOs;

public record BillPaymentDto
{
    public Guid Id { get; init; }
    public Guid BillReminderId { get; init; }
    public DateOnly DueDate { get; init; }
    public DateOnly PaidDate { get; init; }
    public decimal Amount { get; init; }
    /// <summary>
    /// Defaults to USD when an initializer leaves it out.
    /// </summary>
    public string CurrencyCode { get; init; } = "USD";
    public PaymentMethod Method { get; init; }
    public string MethodDisplayName { get; init; } = string.Empty;
    public Guid? LinkedTransactionId { get; init; }
    public string? Notes { get; init; }
    public bool IsOnTime { get; init; }
    public int DaysLate { get; init; }
    public DateTime CreatedAt { get; init; }
}
