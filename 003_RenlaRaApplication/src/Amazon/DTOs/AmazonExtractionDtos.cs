namespace RenlaRa.Application.Amazon.DTOs;

/// <summary>
/// Result of AI extraction from Amazon invoice HTML.
/// </summary>
public record AmazonExtractionResult
{
    /// <summary>
    /// Whether the extraction succeeded.
    /// </summary>
    public bool Success { get; init; }

    /// <summary>
    /// Extracted invoice data (empty if extraction failed).
    /// </summary>
    public IReadOnlyList<ExtractedInvoiceDto> Invoices { get; init; } = [];

    /// <summary>
    /// Error messages if extraction failed.
    /// </summary>
    public IReadOnlyList<string> Errors { get; init; } = [];

    /// <summary>
    /// Raw response from the AI provider (for debugging).
    /// </summary>
    public string? RawResponse { get; init; }

    /// <summary>
    /// Creates a successful result with extracted invoices.
    /// </summary>
    public static AmazonExtractionResult Succeeded(IReadOnlyList<ExtractedInvoiceDto> invoices) => new()
    {
        Success = true,
        Invoices = invoices
    };

    /// <summary>
    /// Creates a failed result with error messages.
    /// </summary>
    public static AmazonExtractionResult Failed(params string[] errors) => new()
    {
        Success = false,
        Errors = errors
    };
}

/// <summary>
/// A single invoice extracted from Amazon invoice HTML.
/// </summary>
public record ExtractedInvoiceDto
{
    public string? OrderId { get; init; }
    public string? ShipmentId { get; init; }
    /// <summary>
    /// Non-nullable, so a date that could not be extracted stays at DateOnly's default rather than
    /// null.
    /// </summary>
    public DateOnly OrderDate { get; init; }
    public DateOnly InvoiceDate { get; init; }
    public string? CardLast4 { get; init; }
    /// <summary>
    /// Amounts default to zero when absent; the shown code never checks that they add up to
    /// TotalCharged.
    /// </summary>
    public decimal Subtotal { get; init; }
    public decimal ShippingCost { get; init; }
    public decimal Tax { get; init; }
    public decimal TotalCharged { get; init; }
    public string? ShippingAddress { get; init; }
    public IReadOnlyList<ExtractedInvoiceItemDto> Items { get; init; } = [];
}

/// <summary>
/// A single line item extracted from an Amazon invoice.
/// </summary>
public record ExtractedInvoiceItemDto
{
    /// <summary>
    /// Never null; an item without a description keeps an empty string.
    /// </summary>
    public string Description { get; init; } = string.Empty;
    public string? ASIN { get; init; }
    /// <summary>
    /// Defaults to 1 so an item given without a quantity still counts once; UnitPrice and
    /// TotalPrice are not reconciled against it.
    /// </summary>
    public int Quantity { get; init; } = 1;
    public decimal UnitPrice { get; init; }
    public decimal TotalPrice { get; init; }
    /// <summary>
    /// Named Seller here but copied nowhere in the shown code; the stored item exposes SellerName
    /// instead.
    /// </summary>
    public string? Seller { get; init; }
}
