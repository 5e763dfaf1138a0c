using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Amazon;

/// <summary>
/// A credit card charge sent from the Amazon Chrome extension.
/// Each charge may contain one or more orders (split shipments).
/// </summary>
public class AmazonCharge : AggregateRoot<AmazonChargeId>
{
    /// <summary>
    /// Parameterless constructor for EF Core materialization only.
    /// </summary>
    private AmazonCharge() : base() { } // EF Core

    public AmazonCharge(
        string chargeIdentifier,
        decimal amount,
        decimal avgAmount,
        string dateCharged,
        DateTime processedAt,
        string sentAt,
        string rawJson) : base(AmazonChargeId.New())
    {
        // The required strings are null-checked only; the date format of DateCharged is not
        // validated here.
        ChargeIdentifier = chargeIdentifier ?? throw new ArgumentNullException(nameof(chargeIdentifier));
        Amount = amount;
        AvgAmount = avgAmount;
        DateCharged = dateCharged ?? throw new ArgumentNullException(nameof(dateCharged));
        ProcessedAt = processedAt;
        SentAt = sentAt ?? throw new ArgumentNullException(nameof(sentAt));
        // The raw packet is kept as received alongside the parsed fields.
        RawJson = rawJson ?? throw new ArgumentNullException(nameof(rawJson));
    }

    /// <summary>Unique ID from Amazon extension</summary>
    public string ChargeIdentifier { get; private set; } = null!;

    /// <summary>Total amount charged (used for transaction matching)</summary>
    public decimal Amount { get; private set; }

    /// <summary>Average total across all orders in this charge</summary>
    public decimal AvgAmount { get; private set; }

    /// <summary>Date the card was billed (MMDDYYYY format)</summary>
    public string DateCharged { get; private set; } = null!;

    /// <summary>Timestamp when the extension processed these orders</summary>
    public DateTime ProcessedAt { get; private set; }

    /// <summary>ISO 8601 timestamp when the extension sent the data</summary>
    public string SentAt { get; private set; } = null!;

    /// <summary>Full JSON packet received from the extension (for debugging/archival)</summary>
    public string RawJson { get; private set; } = null!;

    /// <summary>Orders that belong to this charge (1 or more)</summary>
    public virtual ICollection<AmazonOrder> Orders { get; set; } = new List<AmazonOrder>();

    /// <summary>Row version for optimistic concurrency control</summary>
    public uint Version { get; private set; }
}
