using System;

namespace RenlaRa.Application.Amazon.DTOs;

/// <summary>
/// Amazon invoice item DTO.
/// </summary>
public record AmazonInvoiceItemDto
{
    /// <summary>Id.</summary>
    public Guid Id { get; init; }
    /// <summary>Description.</summary>
    public string Description { get; init; } = null!;
    /// <summary>ASIN.</summary>
    public string? ASIN { get; init; }
    /// <summary>Quantity.</summary>
    public int Quantity { get; init; }
    /// <summary>Unit price.</summary>
    public decimal UnitPrice { get; init; }
    /// <summary>Total price.</summary>
    public decimal TotalPrice { get; init; }
    /// <summary>Seller name.</summary>
    public string SellerName { get; init; } = null!;
    /// <summary>Suggested category id.</summary>
    public Guid? SuggestedCategoryId { get; init; }
    /// <summary>Suggested category name.</summary>
    public string? SuggestedCategoryName { get; init; }
}
