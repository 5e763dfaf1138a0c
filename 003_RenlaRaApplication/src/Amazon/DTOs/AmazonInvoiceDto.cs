using System;
using System.Collections.Generic;

namespace RenlaRa.Application.Amazon.DTOs;

/// <summary>
/// Amazon invoice DTO.
/// </summary>
public record AmazonInvoiceDto
{
    /// <summary>Id.</summary>
    public Guid Id { get; init; }
    /// <summary>Capture id.</summary>
    public Guid CaptureId { get; init; }
    /// <summary>Order id.</summary>
    public string OrderId { get; init; } = null!;
    /// <summary>Order date.</summary>
    public DateOnly OrderDate { get; init; }
    /// <summary>Invoice date.</summary>
    public DateOnly InvoiceDate { get; init; }
    /// <summary>Subtotal.</summary>
    public decimal Subtotal { get; init; }
    /// <summary>Shipping cost.</summary>
    public decimal ShippingCost { get; init; }
    /// <summary>Tax.</summary>
    public decimal Tax { get; init; }
    /// <summary>Total charged.</summary>
    public decimal TotalCharged { get; init; }
    /// <summary>Card last four digits.</summary>
    public string CardLast4 { get; init; } = null!;
    /// <summary>Shipping address.</summary>
    public string? ShippingAddress { get; init; }
    /// <summary>Items.</summary>
    public IReadOnlyList<AmazonInvoiceItemDto> Items { get; init; } = Array.Empty<AmazonInvoiceItemDto>();
}
