namespace RenlaRa.Domain.Amazon;

using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

/// <summary>
/// Aggregate root representing an Amazon statement charge.
/// Can optionally be linked to one or more orders (1:M).
/// </summary>
public class AmazonCharge : AggregateRoot<AmazonChargeId>
{
    /// <summary>
    /// Unique charge identifier from Amazon (Identifier field).
    /// Used for matching to orders.
    /// </summary>
    public string ChargeIdentifier { get; private set; } = null!;

    /// <summary>
    /// Date the charge was made (TransactionPostingDate).
    /// </summary>
    public DateOnly ChargeDate { get; private set; }

    /// <summary>
    /// Amount of the charge from statement.
    /// </summary>
    public decimal ChargeAmount { get; private set; }

    /// <summary>
    /// Last 4 digits of payment method (CardNo).
    /// </summary>
    public string? CardLast4 { get; private set; }

    /// <summary>
    /// Payment method used (PaymentMethod).
    /// </summary>
    public string? PaymentMethod { get; private set; }

    /// <summary>
    /// Type of transaction (TransactionType): Purchase, Refund, Chargeback, Return.
    /// </summary>
    public string TransactionType { get; private set; } = null!;

    /// <summary>
    /// Currency code (Currency).
    /// </summary>
    public string? Currency { get; private set; }

    /// <summary>
    /// Date this charge was imported.
    /// </summary>
    public DateTime ImportedAt { get; private set; }

    /// <summary>
    /// The transaction this charge is matched to.
    /// </summary>
    public TransactionId? MatchedTransactionId { get; private set; }

    /// <summary>
    /// Match confidence score (0-100).
    /// </summary>
    public int? MatchConfidence { get; private set; }

    /// <summary>
    /// When the match was made.
    /// </summary>
    public DateTime? MatchedAt { get; private set; }

    /// <summary>
    /// Held privately so links only change through LinkOrder, UnlinkOrder and ClearOrders.
    /// </summary>
    private readonly List<AmazonChargeOrder> _chargeOrders = new();

    /// <summary>
    /// Orders linked to this charge (join table).
    /// </summary>
    public IReadOnlyList<AmazonChargeOrder> ChargeOrders => _chargeOrders.AsReadOnly();

    /// <summary>
    /// Gets the count of linked orders.
    /// </summary>
    public int OrderCount => _chargeOrders.Count;

    /// <summary>
    /// Whether the charge is matched to a transaction.
    /// </summary>
    public bool IsMatched => MatchedTransactionId != null;

    /// <summary>
    /// Whether this charge has multiple linked orders.
    /// </summary>
    public bool IsMultiOrder => _chargeOrders.Count > 1;

    /// <summary>
    /// Whether this is a refund/chargeback charge.
    /// </summary>
    public bool IsRefund => TransactionType?.Equals("Refund", StringComparison.OrdinalIgnoreCase) == true;

    // Private constructor for EF Core
    private AmazonCharge() : base() { }

    /// <summary>
    /// Guards run before any assignment, so a blank identifier or transaction type throws with no
    /// field set. Trimming happens after the check, so " x " is stored as "x".
    /// </summary>
    private AmazonCharge(
        AmazonChargeId id,
        string chargeIdentifier,
        DateOnly chargeDate,
        decimal chargeAmount,
        string transactionType,
        string? cardLast4,
        string? paymentMethod,
        string? currency)
        : base(id)
    {
        Guard.NotNullOrWhiteSpace(chargeIdentifier, nameof(chargeIdentifier));
        Guard.NotNullOrWhiteSpace(transactionType, nameof(transactionType));

        ChargeIdentifier = chargeIdentifier.Trim();
        ChargeDate = chargeDate;
        ChargeAmount = chargeAmount;
        TransactionType = transactionType.Trim();
        CardLast4 = cardLast4?.Trim();
        PaymentMethod = paymentMethod?.Trim();
        Currency = currency?.Trim();
        ImportedAt = DateTime.UtcNow;
    }

    /// <summary>
    /// Creates a new Amazon charge.
    /// </summary>
    public static AmazonCharge Create(
        string chargeIdentifier,
        DateOnly chargeDate,
        decimal chargeAmount,
        string transactionType,
        string? cardLast4 = null,
        string? paymentMethod = null,
        string? currency = null)
    {
        return new AmazonCharge(
            AmazonChargeId.New(),
            chargeIdentifier,
            chargeDate,
            chargeAmount,
            transactionType,
            cardLast4,
            paymentMethod,
            currency);
    }

    /// <summary>
    /// Links an order to this charge.
    /// </summary>
    public AmazonChargeOrder LinkOrder(AmazonOrderId orderId)
    {
        Guard.NotNull(orderId, nameof(orderId));

        // Check if already linked
        if (_chargeOrders.Any(co => co.OrderId == orderId))
        {
            return _chargeOrders.First(co => co.OrderId == orderId);
        }

        var chargeOrder = AmazonChargeOrder.Create(Id, orderId);
        _chargeOrders.Add(chargeOrder);
        UpdateModifiedTimestamp();

        return chargeOrder;
    }

    /// <summary>
    /// Unlinks an order from this charge.
    /// </summary>
    public void UnlinkOrder(AmazonOrderId orderId)
    {
        // Unlinking an order that is not linked does nothing and leaves the timestamp unchanged.
        var chargeOrder = _chargeOrders.Find(co => co.OrderId == orderId);
        if (chargeOrder is not null)
        {
            _chargeOrders.Remove(chargeOrder);
            UpdateModifiedTimestamp();
        }
    }

    /// <summary>
    /// Clears all order links.
    /// </summary>
    public void ClearOrders()
    {
        // The timestamp is updated even when the list was already empty.
        _chargeOrders.Clear();
        UpdateModifiedTimestamp();
    }

    /// <summary>
    /// Records the match to a transaction.
    /// </summary>
    public void RecordMatch(TransactionId transactionId, int confidence)
    {
        Guard.NotNull(transactionId, nameof(transactionId));
        // The range is inclusive: 0 and 100 are both accepted; 101 or -1 throw.
        Guard.Require(confidence >= 0 && confidence <= 100, "Confidence must be between 0 and 100.");

        MatchedTransactionId = transactionId;
        MatchConfidence = confidence;
        MatchedAt = DateTime.UtcNow;
        // Matching bumps the version rather than only the modified timestamp, so match changes
        // count as versioned state changes.
        IncrementVersion();
    }

    /// <summary>
    /// Clears the match to a transaction.
    /// </summary>
    public void ClearMatch()
    {
        // All three match fields are cleared together, so IsMatched, MatchConfidence and MatchedAt
        // never disagree after a clear.
        MatchedTransactionId = null;
        MatchConfidence = null;
        MatchedAt = null;
        IncrementVersion();
    }

    /// <summary>
    /// Updates payment method info from a later import (privacy masking support).
    /// </summary>
    public bool UpdateFromImport(
        decimal chargeAmount,
        string? cardLast4,
        string? paymentMethod,
        string? currency)
    {
        var wasUpdated = false;

        // Amount is the exception: any differing amount replaces the stored one, so the latest
        // import wins for ChargeAmount.
        if (ChargeAmount != chargeAmount)
        {
            ChargeAmount = chargeAmount;
            wasUpdated = true;
        }

        // Card, payment method and currency are only filled when currently null or empty; a later
        // import never overwrites a value already stored.
        if (string.IsNullOrEmpty(CardLast4) && !string.IsNullOrEmpty(cardLast4))
        {
            CardLast4 = cardLast4.Trim();
            wasUpdated = true;
        }

        if (string.IsNullOrEmpty(PaymentMethod) && !string.IsNullOrEmpty(paymentMethod))
        {
            PaymentMethod = paymentMethod.Trim();
            wasUpdated = true;
        }

        if (string.IsNullOrEmpty(Currency) && !string.IsNullOrEmpty(currency))
        {
            Currency = currency.Trim();
            wasUpdated = true;
        }

        // The modified timestamp moves only when a field actually changed, and the return value
        // tells the caller whether to persist.
        if (wasUpdated)
            UpdateModifiedTimestamp();

        return wasUpdated;
    }
}
