/*
 * Records hold one order and its line items, set only through object initializers. AmazonOrderDto
 * carries totals, payment and shipping fields and owns a list of AmazonOrderItemDto entries;
 * string fields stay null when not supplied.
 */
namespace RenlaRa.Application.Amazon.DTOs;

public record AmazonOrderDto
{
    public string? OrderId { get; init; }
    public string? ShipmentId { get; init; }
    public DateOnly OrderDate { get; init; }
    public DateOnly ShipDate { get; init; }
    public decimal SubTotal { get; init; }
    public decimal ShippingTotal { get; init; }
    public decimal TaxTotal { get; init; }
    public decimal GrandTotal { get; init; }
    public decimal PaymentAmount { get; init; }
    public string? PaymentMethod { get; init; }
    public string? CardLast4 { get; init; }
    public string? ChargeIdentifier { get; init; }
    public string? ShipTo { get; init; }
    public string? Status { get; init; }
    public string? CostCenter { get; init; }
    public string? PurchaseOrderNumber { get; init; }

    /// <summary>
    /// Starts as an empty list, so a new order never has null items. Record equality compares this
    /// list by reference, not by its contents.
    /// </summary>
    public List<AmazonOrderItemDto> Items { get; init; } = [];
}

public record AmazonOrderItemDto
{
    public string? ProductTitle { get; init; }
    public string? ASIN { get; init; }
    /// <summary>
    /// Defaults to 1 when an initializer leaves it out, not 0.
    /// </summary>
    public int Quantity { get; init; } = 1;
    public decimal UnitPrice { get; init; }
    public decimal ItemTotal { get; init; }
    public decimal Tax { get; init; }
    public string? Seller { get; init; }
    public string? AmazonCategory { get; init; }
}
