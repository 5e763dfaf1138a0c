namespace RenlaRa.Domain.Amazon;

using RenlaRa.Domain.Common;

/// <summary>
/// Entity representing an Amazon invoice document (plain text version).
/// One invoice per capture.
/// </summary>
public class AmazonInvoice : Entity<AmazonInvoiceId>
{
    /// <summary>
    /// Reference to the capture this invoice belongs to.
    /// </summary>
    public AmazonCaptureId CaptureId { get; private set; } = null!;

    /// <summary>
    /// Amazon order ID (e.g., "112-1234567-1234567").
    /// </summary>
    public string OrderId { get; private set; } = null!;

    /// <summary>
    /// Date the order was placed.
    /// </summary>
    public DateOnly OrderDate { get; private set; }

    /// <summary>
    /// Date the invoice was generated.
    /// </summary>
    public DateOnly InvoiceDate { get; private set; }

    /// <summary>
    /// Subtotal before shipping and tax.
    /// </summary>
    public decimal Subtotal { get; private set; }

    /// <summary>
    /// Shipping cost.
    /// </summary>
    public decimal ShippingCost { get; private set; }

    /// <summary>
    /// Tax amount.
    /// </summary>
    public decimal Tax { get; private set; }

    /// <summary>
    /// Total amount charged.
    /// </summary>
    public decimal TotalCharged { get; private set; }

    /// <summary>
    /// Last 4 digits of payment card.
    /// </summary>
    public string? CardLast4 { get; private set; }

    /// <summary>
    /// Shipping address.
    /// </summary>
    public string? ShippingAddress { get; private set; }

    /// <summary>
    /// Shipment/tracking ID if available.
    /// </summary>
    public string? ShipmentId { get; private set; }

    private readonly List<AmazonInvoiceItem> _items = new();

    /// <summary>
    /// Line items on the invoice.
    /// </summary>
    public IReadOnlyList<AmazonInvoiceItem> Items => _items.AsReadOnly();

    /// <summary>
    /// Gets the count of items on the invoice.
    /// </summary>
    public int ItemCount => _items.Count;

    /// <summary>
    /// Calculates the sum of all item prices.
    /// </summary>
    public decimal ItemsTotal => _items.Sum(i => i.TotalPrice);

    // Private constructor for EF Core
    private AmazonInvoice() : base() { }

    private AmazonInvoice(
        AmazonInvoiceId id,
        AmazonCaptureId captureId,
        string orderId,
        DateOnly orderDate,
        DateOnly invoiceDate,
        decimal subtotal,
        decimal shippingCost,
        decimal tax,
        decimal totalCharged,
        string? cardLast4 = null,
        string? shippingAddress = null,
        string? shipmentId = null)
        : base(id)
    {
        // Only the total is required to be non-negative; subtotal, shipping and tax may be
        // negative, and nothing checks that they add up to the total.
        Guard.NotNull(captureId, nameof(captureId));
        Guard.NotNullOrWhiteSpace(orderId, nameof(orderId));
        Guard.Require(totalCharged >= 0, "Total charged cannot be negative.");

        CaptureId = captureId;
        OrderId = orderId.Trim();
        OrderDate = orderDate;
        InvoiceDate = invoiceDate;
        Subtotal = subtotal;
        ShippingCost = shippingCost;
        Tax = tax;
        TotalCharged = totalCharged;
        CardLast4 = cardLast4?.Trim();
        ShippingAddress = shippingAddress?.Trim();
        ShipmentId = shipmentId?.Trim();
    }

    /// <summary>
    /// Creates a new Amazon invoice.
    /// </summary>
    public static AmazonInvoice Create(
        AmazonCaptureId captureId,
        string orderId,
        DateOnly orderDate,
        DateOnly invoiceDate,
        decimal subtotal,
        decimal shippingCost,
        decimal tax,
        decimal totalCharged,
        string? cardLast4 = null,
        string? shippingAddress = null,
        string? shipmentId = null)
    {
        return new AmazonInvoice(
            AmazonInvoiceId.New(),
            captureId,
            orderId,
            orderDate,
            invoiceDate,
            subtotal,
            shippingCost,
            tax,
            totalCharged,
            cardLast4,
            shippingAddress,
            shipmentId);
    }

    /// <summary>
    /// Adds an item to the invoice.
    /// </summary>
    public AmazonInvoiceItem AddItem(
        string description,
        int quantity,
        decimal unitPrice,
        decimal totalPrice,
        string? asin = null,
        string? sellerName = null,
        Transactions.CategoryId? suggestedCategoryId = null)
    {
        // The item gets this invoice's id as its parent, so items cannot be attached to a
        // different invoice through this method.
        var item = AmazonInvoiceItem.Create(
            Id,
            description,
            quantity,
            unitPrice,
            totalPrice,
            asin,
            sellerName,
            suggestedCategoryId);

        _items.Add(item);
        UpdateModifiedTimestamp();

        return item;
    }

    /// <summary>
    /// Removes an item from the invoice.
    /// </summary>
    public void RemoveItem(AmazonInvoiceItemId itemId)
    {
        // Removing an id that is not present does nothing and leaves the timestamp unchanged.
        var item = _items.Find(i => i.Id == itemId);
        if (item is not null)
        {
            _items.Remove(item);
            UpdateModifiedTimestamp();
        }
    }

    /// <summary>
    /// Clears all items from the invoice.
    /// </summary>
    public void ClearItems()
    {
        // The timestamp is updated even when there were no items.
        _items.Clear();
        UpdateModifiedTimestamp();
    }
}
