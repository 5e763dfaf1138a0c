namespace RenlaRa.Domain.Amazon;

using System.Security.Cryptography;
using System.Text;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

/// <summary>
/// Aggregate root representing an Amazon order from OrderHistory.csv.
/// Represents a shipment/delivery group - matched to a single transaction.
/// </summary>
public class AmazonOrder : AggregateRoot<AmazonOrderId>
{
    /// <summary>
    /// Amazon order ID (e.g., "112-1234567-1234567").
    /// Groups multiple ShipmentItems from the same delivery.
    /// </summary>
    public string OrderId { get; private set; } = null!;

    /// <summary>
    /// Unique shipment/delivery ID from OrderHistory.csv.
    /// </summary>
    public string ShipmentId { get; private set; } = null!;

    /// <summary>
    /// Hash signature for matching orders across exports.
    /// Used to detect re-imports and avoid duplicates.
    /// </summary>
    public string OrderSignature { get; private set; } = null!;

    /// <summary>
    /// Date the order was placed.
    /// </summary>
    public DateOnly OrderDate { get; private set; }

    /// <summary>
    /// Date the order was shipped/delivered.
    /// </summary>
    public DateOnly ShipDate { get; private set; }

    /// <summary>
    /// Subtotal before shipping and tax.
    /// </summary>
    public decimal SubTotal { get; private set; }

    /// <summary>
    /// Shipping cost for this delivery.
    /// </summary>
    public decimal ShippingTotal { get; private set; }

    /// <summary>
    /// Tax amount.
    /// </summary>
    public decimal TaxTotal { get; private set; }

    /// <summary>
    /// Total charged amount for this delivery.
    /// </summary>
    public decimal GrandTotal { get; private set; }

    /// <summary>
    /// Amount paid (may differ from GrandTotal for partial gift card payments).
    /// </summary>
    public decimal PaymentAmount { get; private set; }

    /// <summary>
    /// Payment method used (e.g., "Visa ****1234", "Gift Card", "Alexa Pay").
    /// </summary>
    public string? PaymentMethod { get; private set; }

    /// <summary>
    /// Last 4 digits of payment card.
    /// </summary>
    public string? CardLast4 { get; private set; }

    /// <summary>
    /// Charge identifier for statement matching.
    /// </summary>
    public string? ChargeIdentifier { get; private set; }

    /// <summary>
    /// Shipping address (may be masked for privacy).
    /// </summary>
    public string? ShipTo { get; private set; }

    /// <summary>
    /// Shipping address from invoice import.
    /// </summary>
    public string? ShippingAddress { get; private set; }

    /// <summary>
    /// Cost center/project code if captured with order.
    /// </summary>
    public string? CostCenter { get; private set; }

    /// <summary>
    /// Purchase order number if available.
    /// </summary>
    public string? PurchaseOrderNumber { get; private set; }

    /// <summary>
    /// Order status (maps to OrderStatus).
    /// </summary>
    public AmazonOrderStatus Status { get; private set; }

    /// <summary>
    /// Date this order was imported from CSV.
    /// </summary>
    public DateTime ImportedAt { get; private set; }

    /// <summary>
    /// Current matching status.
    /// </summary>
    public AmazonMatchStatus MatchStatus { get; private set; }

    /// <summary>
    /// The transaction this order is matched to.
    /// </summary>
    public TransactionId? MatchedTransactionId { get; private set; }

    /// <summary>
    /// Match confidence score (0-100).
    /// </summary>
    public int? MatchConfidence { get; private set; }

    /// <summary>
    /// Notes about the match (e.g., match criteria used).
    /// </summary>
    public string? MatchNotes { get; private set; }

    /// <summary>
    /// When the match was made.
    /// </summary>
    public DateTime? MatchedAt { get; private set; }

    /// <summary>
    /// Category assigned to this order (from budget category mapping).
    /// </summary>
    public Guid? CategoryId { get; private set; }

    /// <summary>
    /// Full category path (e.g., "Shopping/Groceries").
    /// </summary>
    public string? CategoryPath { get; private set; }

    /// <summary>
    /// Shipping category ID (if different from main category).
    /// </summary>
    public Guid? ShippingCategoryId { get; private set; }

    private readonly List<AmazonOrderItem> _items = new();

    /// <summary>
    /// Items in this order (from ShipmentItems.csv).
    /// </summary>
    public IReadOnlyList<AmazonOrderItem> Items => _items.AsReadOnly();

    /// <summary>
    /// Gets the count of items in this order.
    /// </summary>
    public int ItemCount => _items.Count;

    /// <summary>
    /// Gets the total quantity of all items.
    /// </summary>
    public int TotalQuantity => _items.Sum(i => i.Quantity);

    /// <summary>
    /// Whether the order is matched to a transaction.
    /// </summary>
    public bool IsMatched => MatchStatus == AmazonMatchStatus.Matched || MatchStatus == AmazonMatchStatus.SplitCreated;

    /// <summary>
    /// Whether splits have been created for this order.
    /// </summary>
    public bool HasSplit => MatchStatus == AmazonMatchStatus.SplitCreated;

    /// <summary>
    /// Whether this order can be matched.
    /// </summary>
    public bool CanMatch => MatchStatus.CanMatch();

    /// <summary>
    /// Whether a split can be created.
    /// </summary>
    public bool CanCreateSplit => MatchStatus.CanCreateSplit();

    /// <summary>
    /// Whether this order has pending splits that need user approval.
    /// </summary>
    public bool HasPendingSplits => MatchStatus == AmazonMatchStatus.SplitsPending;

    /// <summary>
    /// Gets the item summary for display.
    /// </summary>
    public string ItemsSummary
    {
        get
        {
            if (_items.Count == 0) return "No items";
            // A single item shows its title; three items show "FirstTitle + 2 more".
            if (_items.Count == 1) return _items[0].ProductTitle;
            return $"{_items[0].ProductTitle} + {_items.Count - 1} more";
        }
    }

    // Private constructor for EF Core
    private AmazonOrder() : base() { }

    private AmazonOrder(
        AmazonOrderId id,
        string orderId,
        string shipmentId,
        DateOnly orderDate,
        DateOnly shipDate,
        decimal subTotal,
        decimal shippingTotal,
        decimal taxTotal,
        decimal grandTotal,
        decimal paymentAmount,
        string? paymentMethod,
        string? cardLast4,
        string? shipTo,
        AmazonOrderStatus status)
        : base(id)
    {
        Guard.NotNullOrWhiteSpace(orderId, nameof(orderId));
        Guard.NotNullOrWhiteSpace(shipmentId, nameof(shipmentId));
        Guard.Require(grandTotal >= 0, "Grand total cannot be negative.");

        OrderId = orderId.Trim();
        ShipmentId = shipmentId.Trim();

        // Generate order signature for dedup/smart import
        OrderSignature = GenerateOrderSignature(orderId, shipDate, grandTotal);

        OrderDate = orderDate;
        ShipDate = shipDate;
        SubTotal = subTotal;
        ShippingTotal = shippingTotal;
        TaxTotal = taxTotal;
        GrandTotal = grandTotal;
        // A zero or negative payment amount falls back to the grand total. For example,
        // paymentAmount 0 and grandTotal 42.50 store 42.50.
        PaymentAmount = paymentAmount > 0 ? paymentAmount : grandTotal;
        PaymentMethod = paymentMethod?.Trim();
        CardLast4 = cardLast4?.Trim();
        ShipTo = shipTo?.Trim();
        Status = status;
        ImportedAt = DateTime.UtcNow;
        // Every new order starts as Pending, whatever the import's order status.
        MatchStatus = AmazonMatchStatus.Pending;
    }

    /// <summary>
    /// Creates a new Amazon order from OrderHistory.csv data.
    /// </summary>
    public static AmazonOrder Create(
        string orderId,
        string shipmentId,
        DateOnly orderDate,
        DateOnly shipDate,
        decimal subTotal,
        decimal shippingTotal,
        decimal taxTotal,
        decimal grandTotal,
        decimal paymentAmount = 0,
        string? paymentMethod = null,
        string? cardLast4 = null,
        string? chargeIdentifier = null,
        string? shipTo = null,
        AmazonOrderStatus status = AmazonOrderStatus.Delivered)
    {
        // ChargeIdentifier is set through the initializer after construction, so the constructor
        // never sees it and the signature does not depend on it.
        return new AmazonOrder(
            AmazonOrderId.New(),
            orderId,
            shipmentId,
            orderDate,
            shipDate,
            subTotal,
            shippingTotal,
            taxTotal,
            grandTotal,
            paymentAmount,
            paymentMethod,
            cardLast4,
            shipTo,
            status)
        {
            ChargeIdentifier = chargeIdentifier?.Trim()
        };
    }

    /// <summary>
    /// Adds an item to this order.
    /// </summary>
    public AmazonOrderItem AddItem(
        string productTitle,
        int quantity,
        decimal unitPrice,
        decimal itemTotal,
        decimal tax,
        string? asin = null,
        string? seller = null,
        string? amazonCategory = null)
    {
        var item = AmazonOrderItem.Create(
            Id,
            productTitle,
            quantity,
            unitPrice,
            itemTotal,
            tax,
            asin,
            seller,
            amazonCategory);

        _items.Add(item);
        UpdateModifiedTimestamp();

        return item;
    }

    /// <summary>
    /// Removes an item from this order.
    /// </summary>
    public void RemoveItem(AmazonOrderItemId itemId)
    {
        var item = _items.Find(i => i.Id == itemId);
        if (item is not null)
        {
            _items.Remove(item);
            UpdateModifiedTimestamp();
        }
    }

    /// <summary>
    /// Clears all items from this order.
    /// </summary>
    public void ClearItems()
    {
        _items.Clear();
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Sets the cost center for this order.
    /// </summary>
    public void SetCostCenter(string? costCenter)
    {
        CostCenter = costCenter?.Trim();
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Sets the purchase order number.
    /// </summary>
    public void SetPurchaseOrderNumber(string? poNumber)
    {
        PurchaseOrderNumber = poNumber?.Trim();
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Sets the shipping address.
    /// </summary>
    public void SetShippingAddress(string? address)
    {
        ShippingAddress = address?.Trim();
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Records the match to a transaction.
    /// </summary>
    public void RecordMatch(TransactionId transactionId, int confidence, string? notes = null)
    {
        // The status check comes first, so a matched or dismissed order fails before the arguments
        // are checked.
        Guard.Require(CanMatch, "Cannot match order in current status.");
        Guard.NotNull(transactionId, nameof(transactionId));
        Guard.Require(confidence is >= 0 and <= 100, "Confidence must be between 0 and 100.");

        MatchedTransactionId = transactionId;
        MatchConfidence = confidence;
        MatchNotes = notes?.Trim();
        MatchedAt = DateTime.UtcNow;
        // RecordMatch always sets Matched, even for low confidence; MarkForReview must be called
        // separately.
        MatchStatus = AmazonMatchStatus.Matched;
        IncrementVersion();
    }

    /// <summary>
    /// Sets the category for this order.
    /// </summary>
    public void SetCategory(Guid? categoryId, string? categoryPath)
    {
        CategoryId = categoryId;
        CategoryPath = categoryPath?.Trim();
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Updates the order details.
    /// </summary>
    public void UpdateDetails(
        string orderId,
        DateOnly orderDate,
        DateOnly shipDate,
        decimal subTotal,
        decimal shippingTotal,
        decimal taxTotal,
        decimal grandTotal,
        string? paymentMethod,
        string? shipTo,
        string? notes)
    {
        Guard.NotNullOrWhiteSpace(orderId, nameof(orderId));

        OrderId = orderId.Trim();
        OrderDate = orderDate;
        ShipDate = shipDate;
        SubTotal = subTotal;
        ShippingTotal = shippingTotal;
        TaxTotal = taxTotal;
        GrandTotal = grandTotal;
        PaymentMethod = paymentMethod?.Trim();
        ShipTo = shipTo?.Trim();
        // UpdateDetails writes the notes into MatchNotes, overwriting any match notes already
        // stored.
        MatchNotes = notes?.Trim();

        // Recalculate signature
        OrderSignature = GenerateOrderSignature(OrderId, ShipDate, GrandTotal);
        // ShipmentId is rebuilt as order id plus ship date, e.g. "112-1|20240305", replacing the
        // imported shipment id. Two deliveries of one order on the same day end up with the same
        // value.
        ShipmentId = $"{OrderId}|{ShipDate:yyyyMMdd}";

        IncrementVersion();
    }

    /// <summary>
    /// Marks the order as having splits created.
    /// </summary>
    public void MarkSplitCreated()
    {
        // Which statuses allow a split is decided by CanCreateSplit on the status type, not here.
        Guard.Require(CanCreateSplit, "Cannot create split in current status.");
        MatchStatus = AmazonMatchStatus.SplitCreated;
        IncrementVersion();
    }

    /// <summary>
    /// Marks the order as having splits pending user approval.
    /// Called after splits are auto-generated but awaiting user review.
    /// </summary>
    public void MarkSplitsPending()
    {
        // Pending splits can only follow Matched, not ReviewRequired or Pending.
        Guard.Require(MatchStatus == AmazonMatchStatus.Matched, "Order must be matched before marking splits as pending.");
        MatchStatus = AmazonMatchStatus.SplitsPending;
        IncrementVersion();
    }

    /// <summary>
    /// Sets the shipping category (may differ from product category).
    /// </summary>
    public void SetShippingCategory(Guid? categoryId)
    {
        ShippingCategoryId = categoryId;
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Updates the matched transaction (used in re-match scenarios).
    /// </summary>
    public void UpdateMatchedTransactionId(TransactionId newTransactionId)
    {
        // Only the transaction id changes; status, confidence and MatchedAt keep their old values
        // and the version is not bumped.
        Guard.NotNull(newTransactionId, nameof(newTransactionId));
        MatchedTransactionId = newTransactionId;
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Marks the order as needing review (low confidence match).
    /// </summary>
    public void MarkForReview(string? reason = null)
    {
        // Completed statuses are left alone, so a late review or unmatched call cannot undo a
        // finished match.
        if (MatchStatus.IsCompleted())
            return;

        MatchStatus = AmazonMatchStatus.ReviewRequired;
        MatchNotes = reason?.Trim();
        IncrementVersion();
    }

    /// <summary>
    /// Marks the order as unmatched (needs attention).
    /// </summary>
    public void MarkUnmatched(string? reason = null)
    {
        if (MatchStatus.IsCompleted())
            return;

        MatchStatus = AmazonMatchStatus.Unmatched;
        MatchNotes = reason?.Trim();
        IncrementVersion();
    }

    /// <summary>
    /// Dismisses the order (not needed).
    /// </summary>
    public void Dismiss(string? reason = null)
    {
        // Dismiss has no status guard and overrides any state, including Matched, while keeping
        // MatchedTransactionId.
        MatchStatus = AmazonMatchStatus.Dismissed;
        MatchNotes = reason?.Trim();
        IncrementVersion();
    }

    /// <summary>
    /// Resets a dismissed order back to Pending for reprocessing.
    /// Called when a re-import provides richer data (e.g., payment info).
    /// </summary>
    public void RestoreFromDismissal()
    {
        // Clears the notes so the dismissal reason does not carry over into the new pass.
        Guard.Require(MatchStatus == AmazonMatchStatus.Dismissed, "Can only restore a dismissed order.");
        MatchStatus = AmazonMatchStatus.Pending;
        MatchNotes = null;
        IncrementVersion();
    }

    /// <summary>
    /// Fills in any missing fields on this order from a re-imported version.
    /// Only updates fields that are currently null/empty/zero and non-null in the import.
    /// Returns true if any fields were updated.
    /// </summary>
    public bool UpdateFromImport(
        string? paymentMethod,
        string? cardLast4,
        string? shipTo,
        string? costCenter,
        string? purchaseOrderNumber,
        AmazonOrderStatus status,
        decimal subTotal,
        decimal shippingTotal,
        decimal taxTotal,
        decimal paymentAmount = 0)
    {
        var updated = false;

        if (string.IsNullOrEmpty(PaymentMethod) && !string.IsNullOrEmpty(paymentMethod))
        {
            PaymentMethod = paymentMethod.Trim();
            updated = true;
        }

        // "N/A" counts as missing on both sides, so a masked card is replaced by real digits but
        // never stored as the new value.
        if (string.IsNullOrEmpty(CardLast4) || CardLast4 == "N/A")
        {
            if (!string.IsNullOrEmpty(cardLast4) && cardLast4 != "N/A")
            {
                CardLast4 = cardLast4.Trim();
                updated = true;

                // Payment info was missing before — reset Dismissed orders so they can be matched
                if (MatchStatus == AmazonMatchStatus.Dismissed)
                {
                    // Only the status and notes are reset, without a version bump, unlike
                    // RestoreFromDismissal.
                    MatchStatus = AmazonMatchStatus.Pending;
                    MatchNotes = "Re-imported with payment info — reset from Dismissed";
                }
            }
        }

        if (string.IsNullOrEmpty(ShipTo) && !string.IsNullOrEmpty(shipTo))
        {
            ShipTo = shipTo.Trim();
            updated = true;
        }

        if (string.IsNullOrEmpty(CostCenter) && !string.IsNullOrEmpty(costCenter))
        {
            CostCenter = costCenter.Trim();
            updated = true;
        }

        if (string.IsNullOrEmpty(PurchaseOrderNumber) && !string.IsNullOrEmpty(purchaseOrderNumber))
        {
            PurchaseOrderNumber = purchaseOrderNumber.Trim();
            updated = true;
        }

        // Unknown is the only status treated as missing; a known status is never replaced by an
        // import.
        if (Status == AmazonOrderStatus.Unknown && status != AmazonOrderStatus.Unknown)
        {
            Status = status;
            updated = true;
        }

        // Update financial fields if they were missing (0.00) and now have values
        if (SubTotal == 0 && subTotal != 0)
        {
            SubTotal = subTotal;
            updated = true;
        }

        if (ShippingTotal == 0 && shippingTotal != 0)
        {
            ShippingTotal = shippingTotal;
            updated = true;
        }

        if (TaxTotal == 0 && taxTotal != 0)
        {
            TaxTotal = taxTotal;
            updated = true;
        }

        // Update PaymentAmount if it was 0 or defaulted to GrandTotal and import has a different value
        if ((PaymentAmount == 0 || PaymentAmount == GrandTotal) && paymentAmount > 0 && paymentAmount != GrandTotal)
        {
            PaymentAmount = paymentAmount;
            updated = true;
        }

        if (updated)
        {
            UpdateModifiedTimestamp();
        }

        return updated;
    }

    /// <summary>
    /// Clears the match to a transaction (for re-matching scenarios).
    /// </summary>
    public void ClearMatch()
    {
        // Clearing is refused for split, dismissed and unmatched states; the category fields are
        // cleared too, but ShippingCategoryId is kept.
        Guard.Require(MatchStatus is AmazonMatchStatus.Matched or AmazonMatchStatus.ReviewRequired,
            "Can only clear match from Matched or ReviewRequired status.");

        MatchedTransactionId = null;
        MatchConfidence = null;
        MatchNotes = null;
        MatchedAt = null;
        CategoryId = null;
        CategoryPath = null;
        MatchStatus = AmazonMatchStatus.Pending;
        IncrementVersion();
    }

    /// <summary>
    /// Generates a unique signature for this order for dedup/smart import matching.
    /// </summary>
    public static string GenerateOrderSignature(string orderId, DateOnly shipDate, decimal grandTotal)
    {
        // Example: "112-1|2024-03-05|19.90". F2 rounds the total to two places, so 19.9 and 19.90
        // give the same hash. Changing this format changes every signature and breaks duplicate
        // detection against stored orders.
        var signatureData = $"{orderId.Trim()}|{shipDate:yyyy-MM-dd}|{grandTotal:F2}";
        using var sha = SHA256.Create();
        // Base64 of a 32-byte SHA-256 digest is always 44 characters.
        return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(signatureData)));
    }

    /// <summary>
    /// Parses Amazon OrderStatus string to AmazonOrderStatus enum.
    /// </summary>
    public static AmazonOrderStatus ParseStatus(string? status)
    {
        if (string.IsNullOrWhiteSpace(status))
            return AmazonOrderStatus.Unknown;

        // Matching ignores case, and both spellings of cancelled map to one value. Unknown text
        // becomes Unknown, which UpdateFromImport treats as missing.
        return status.ToUpperInvariant() switch
        {
            "PENDING" => AmazonOrderStatus.Pending,
            "SHIPPED" => AmazonOrderStatus.Shipped,
            "DELIVERED" => AmazonOrderStatus.Delivered,
            "RETURNED" => AmazonOrderStatus.Returned,
            "CANCELLED" or "CANCELED" => AmazonOrderStatus.Cancelled,
            "REFUNDED" => AmazonOrderStatus.Refunded,
            _ => AmazonOrderStatus.Unknown
        };
    }
}
