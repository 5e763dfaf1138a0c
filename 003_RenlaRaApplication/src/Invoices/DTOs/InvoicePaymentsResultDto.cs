/*
 * Positional record pairing payment list items with a count and total amount.
 */
namespace RenlaRa.Application.Invoices.DTOs;

public record InvoicePaymentsResultDto(
    IReadOnlyList<InvoicePaymentListItemDto> Items,
    int TotalCount,
    decimal TotalAmount);
