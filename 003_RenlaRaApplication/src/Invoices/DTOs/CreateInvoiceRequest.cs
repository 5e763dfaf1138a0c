/*
 * Carries the input for creating an invoice: customer, optional number or prefix, dates, tax
 * settings and line items, each with quantity, rate and taxable flag.
 */
namespace RenlaRa.Application.Invoices.DTOs;

public record CreateInvoiceRequest
{
    public Guid CustomerId { get; init; }
    public string? InvoiceNumber { get; init; }
    /// <summary>Defaults to "INV-" when not supplied.</summary>
    public string InvoiceNumberPrefix { get; init; } = "INV-";
    /// <summary>
    /// When omitted, this is set per instance to the current UTC date with the time at midnight.
    /// </summary>
    public DateTime IssueDate { get; init; } = DateTime.UtcNow.Date;
    public DateTime? DueDate { get; init; }
    public string? Notes { get; init; }
    public string? Terms { get; init; }
    public decimal? TaxRate { get; init; }
    public bool ApplyTax { get; init; }
    public string? CustomerReference { get; init; }

    public IReadOnlyList<CreateInvoiceLineItemRequest> LineItems { get; init; } = [];
}

public record CreateInvoiceLineItemRequest
{
    public Guid? ServiceId { get; init; }
    public string Description { get; init; } = string.Empty;
    public string? Details { get; init; }
    /// <summary>
    /// An omitted quantity counts as 1, and an omitted IsTaxable counts as true.
    /// </summary>
    public decimal Quantity { get; init; } = 1;
    public string? UnitLabel { get; init; }
    public decimal Rate { get; init; }
    public Guid? CategoryId { get; init; }
    public bool IsTaxable { get; init; } = true;
}
