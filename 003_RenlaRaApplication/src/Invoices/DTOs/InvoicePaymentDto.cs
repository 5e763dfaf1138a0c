/*
 * Holds one recorded invoice payment as an init-only record, with the payment method kept both as
 * the enum value and as a ready-made display string.
 */
namespace RenlaRa.Application.Invoices.DTOs;

public record InvoicePaymentDto
{
    public Guid Id { get; init; }
    public Guid InvoiceId     { get; init; }
    public DateTime PaymentDate { get; init; }
    public decimal Amount     { get; init; }
    public RenlaRa.Domain.Billing.PaymentMethod Method { get; init; }
    /// <summary>
    /// Defaults to an empty string, so it is never null even when left unset.
    /// </summary>
    public string MethodDisplayName { get; init; } = string.Empty;
    public string? ReferenceNumber  { get; init; }
    public Guid? LinkedTransactionId { get; init; }
    public string? Notes            { get; init; }
    public DateTime RecordedAt      { get; init; }
}
