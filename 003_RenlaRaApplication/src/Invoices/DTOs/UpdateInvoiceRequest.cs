/*
 * Carries edits to an invoice; every field is nullable, so each can be omitted, and ApplyTax can
 * tell unset apart from false.
 */
namespace RenlaRa.Application.Invoices.DTOs;

public record UpdateInvoiceRequest
{
    public Guid? CustomerId { get; init; }
    public string? InvoiceNumber { get; init; }
    public DateTime? IssueDate { get; init; }
    public DateTime? DueDate { get; init; }
    public string? Notes { get; init; }
    public string? Terms { get; init; }
    public decimal? TaxRate { get; init; }
    public bool? ApplyTax { get; init; }
    public string? CustomerReference { get; init; }
}
