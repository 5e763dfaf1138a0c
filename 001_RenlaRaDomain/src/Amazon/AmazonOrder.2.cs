using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Amazon;

/// <summary>
/// A single Amazon order within a charge. Multiple orders may share the same
/// ChargeIdentifier when Amazon splits a single purchase into separate shipments.
/// </summary>
public class AmazonOrder : AggregateRoot<AmazonOrderId>
{
    /// <summary>
    /// Parameterless constructor for EF Core materialization only.
    /// </summary>
    private AmazonOrder() : base() { } // EF Core

    public AmazonOrder(
        string orderId,
        AmazonOrderStatus status,
        DateOnly orderDate,
        decimal amount,
        DateOnly dateCharged)
        : base(AmazonOrderId.New())
    {
        // MatchStatus starts as Pending through its initializer, not through this constructor.
        OrderId = orderId ?? throw new ArgumentNullException(nameof(orderId));
        Status = status;
        OrderDate = orderDate;
        Amount = amount;
        DateCharged = dateCharged;
    }

    /// <summary>Amazon order ID</summary>
    public string OrderId { get; private set; } = null!;

    /// <summary>Delivery/order status from the extension</summary>
    public AmazonOrderStatus Status { get; private set; }

    /// <summary>Date the order was placed</summary>
    public DateOnly OrderDate { get; private set; }

    /// <summary>Order amount (used for matching; should sum to charge amount)</summary>
    public decimal Amount { get; private set; }

    /// <summary>Date the card was billed</summary>
    public DateOnly DateCharged { get; private set; }

    /// <summary>Row version for optimistic concurrency control</summary>
    public uint Version { get; private set; }

    // Denormalized charge fields (populated during match from parent AmazonCharge)
    public string? ChargeIdentifier { get; set; }
    /// <summary>
    /// These copies are public-settable and are not kept in sync with the charge after they are
    /// copied.
    /// </summary>
    public decimal? ChargeAmount { get; set; }
    public decimal? ChargeAvgAmount { get; set; }
    public string? RawJson { get; set; }
    public DateTime? ProcessedAt { get; set; }
    public string? SentAt { get; set; }
    /// <summary>One or more invoices belonging to this order (1:N)</summary>
    public virtual ICollection<AmazonInvoice>? Invoices { get; set; }

    // Matching fields
    public AmazonMatchStatus MatchStatus { get; private set; } = AmazonMatchStatus.Pending;
    /// <summary>
    /// This is a raw Guid rather than a TransactionId, unlike AmazonCapture.
    /// </summary>
    public Guid? MatchedTransactionId { get; private set; }
    public bool IsSplitPayment { get; private set; }
    public string? SplitPaymentData { get; private set; }
    public string? CaptureHash { get; private set; }
    public string? CapturePath { get; private set; }

    /// <summary>Sets the primary invoice (backwards compat)</summary>
    public void SetPrimaryInvoice(AmazonInvoice invoice)
    {
    }

    /// <summary>Marks this order as matching a transaction exactly</summary>
    public void MarkAsMatched(Guid transactionId)
    {
        // No status guard here: any state, including Dismissed, can be overwritten to Matched.
        MatchStatus = AmazonMatchStatus.Matched;
        MatchedTransactionId = transactionId;
    }

    /// <summary>Marks this order as a split payment (requires manual entry)</summary>
    public void MarkAsSplitPayment()
    {
        // A split payment is also review-required; IsSplitPayment is never reset to false in this
        // class.
        MatchStatus = AmazonMatchStatus.ReviewRequired;
        IsSplitPayment = true;
    }

    /// <summary>Marks this order as needing manual review</summary>
    public void MarkForManualReview()
    {
        // Leaves IsSplitPayment and MatchedTransactionId unchanged.
        MatchStatus = AmazonMatchStatus.ReviewRequired;
    }

    /// <summary>Records split payment information</summary>
    public void SetSplitPaymentData(string data)
    {
        // Storing split data always forces the order back to review.
        SplitPaymentData = data;
        MatchStatus = AmazonMatchStatus.ReviewRequired;
    }

    /// <summary>Adds a new invoice to this order's collection</summary>
    public void AddInvoice(AmazonInvoice invoice)
    {
        // The collection is created lazily because it is nullable and may be null when the order
        // is constructed.
        Invoices ??= new List<AmazonInvoice>();
        Invoices.Add(invoice);
    }
}

/// <summary>Matching state of an Amazon order against bank transactions</summary>
public enum AmazonMatchStatus
{
    /// <summary>
    /// Values are persisted as numbers; reordering them would change the meaning of stored rows.
    /// </summary>
    Pending = 0,
    ReviewRequired = 1,
    Matched = 2,
    SplitsPending = 3,
    SplitCreated = 4,
    Dismissed = 5,
    Unmatched = 6
}

/// <summary>Delivery/order status reported by the extension</summary>
public enum AmazonOrderStatus
{
    /// <summary>
    /// Values are persisted as numbers; reordering them would change the meaning of stored rows.
    /// </summary>
    Pending = 0,
    Shipped = 1,
    Delivered = 2,
    Returned = 3,
    Cancelled = 4,
    Refunded = 5,
    Unknown = 6
}
