/*
 * Immutable records shape a payments report: a header with count, total and average amount, a
 * breakdown by payment method, and per-customer groups that each carry their own payment list
 * items. Every collection defaults to an empty array, so an unset list reads as empty rather than
 * null.
 */
namespace RenlaRa.Application.Invoices.DTOs;

/// <summary>Report-specific summary (no taxes, no discounts).</summary>
public record InvoicePaymentsReportDto
{
    public int TotalCount { get; init; }
    public decimal TotalAmount { get; init; }
    public decimal AverageAmount { get; init; }
    /// <summary>
    /// Init-only, so the property can't be reassigned once the record is built.
    /// </summary>
    public IReadOnlyList<PaymentMethodBreakdownDto> MethodBreakdown { get; init; } =
        Array.Empty<PaymentMethodBreakdownDto>();
    public IReadOnlyList<CustomerPaymentGroupDto> CustomerGroups { get; init; } =
        Array.Empty<CustomerPaymentGroupDto>();
}

public record PaymentMethodBreakdownDto
{
    public string MethodName { get; init; } = string.Empty;
    public int Count { get; init; }
    public decimal Amount { get; init; }
}

public record CustomerPaymentGroupDto
{
    public Guid CustomerId { get; init; }
    public string CustomerName { get; init; } = string.Empty;
    public decimal Subtotal { get; init; }
    public IReadOnlyList<InvoicePaymentListItemDto> Payments { get; init; } =
        Array.Empty<InvoicePaymentListItemDto>();
}
