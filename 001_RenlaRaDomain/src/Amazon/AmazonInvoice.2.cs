using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Amazon;

/// <summary>
/// Entity representing parsed Amazon invoice data from the order details page
/// Stores the actual itemized receipt for traceability and detailed splitting
/// </summary>
public class AmazonInvoice : AggregateRoot<AmazonInvoiceId>
{
    /// <summary>
    /// Parameterless constructor for EF Core materialization only.
    /// </summary>
    private AmazonInvoice() : base() { } // EF Core constructor

    public AmazonInvoice(
        string orderId,
        DateOnly orderPlaced,
        DateOnly billedDate,
        DateOnly giftCardsDate,
        DateOnly? cardAttribution,
        string invoiceJson) : base(AmazonInvoiceId.New())
    {
        // Only the string fields are null-checked; the dates are stored without any ordering
        // check.
        OrderId = orderId ?? throw new ArgumentNullException(nameof(orderId));
        OrderPlaced = orderPlaced;
        BilledDate = billedDate;
        GiftCardsDate = giftCardsDate;
        CardAttribution = cardAttribution;
        // ParsedAt stays at its default value until MarkAsParsed is called.
        InvoiceJson = invoiceJson ?? throw new ArgumentNullException(nameof(invoiceJson));
    }

    /// <summary>Amazon order ID linking to the capture</summary>
    public string OrderId { get; private set; } = null!;

    /// <summary>Date the order was placed</summary>
    public DateOnly OrderPlaced { get; private set; }

    /// <summary>Date the card was charged</summary>
    public DateOnly BilledDate { get; private set; }

    /// <summary>Date the gift card was applied (often same as billed)</summary>
    public DateOnly GiftCardsDate { get; private set; }

    /// <summary>Card attribution date (may differ from BilledDate if delayed attribution)</summary>
    public DateOnly? CardAttribution { get; private set; }

    /// <summary>JSON serialized parsed invoice data</summary>
    public string InvoiceJson { get; private set; } = null!;

    /// <summary>Reference to the AmazonCapture that was matched</summary>
    public AmazonCaptureId? CaptureId { get; private set; }

    /// <summary>When the invoice was parsed</summary>
    public DateTime ParsedAt { get; private set; }

    /// <summary>Row version for optimistic concurrency control</summary>
    public uint Version { get; private set; }

    /// <summary>Item-level records for detailed reporting (populated after JSON storage)</summary>
    public virtual ICollection<AmazonInvoiceItem> Items { get; private set; } = new List<AmazonInvoiceItem>();

    /// <summary>Links this invoice to a capture after matching</summary>
    public void LinkToCapture(AmazonCaptureId captureId)
    {
        // Linking again overwrites the previous capture with no status check.
        CaptureId = captureId;
    }

    /// <summary>Marks when this invoice was parsed</summary>
    public void MarkAsParsed()
    {
        ParsedAt = DateTime.UtcNow;
    }

    /// <summary>Adds an item to this invoice</summary>
    public void AddItem(AmazonInvoiceItem item)
    {
        // No duplicate check is made; adding the same item twice stores it twice.
        Items.Add(item);
    }
}
