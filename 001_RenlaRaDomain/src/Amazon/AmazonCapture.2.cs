using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Amazon;

/// <summary>
/// Entity representing a captured Amazon receipt pending transaction matching
/// </summary>
public class AmazonCapture : AggregateRoot<AmazonCaptureId>
{
    /// <summary>
    /// Parameterless constructor for EF Core materialization only.
    /// </summary>
    private AmazonCapture() : base() { } // EF Core constructor

    public AmazonCapture(
        string orderId,
        DateOnly orderDate,
        DateOnly shipDate,
        DateOnly billedDate,
        decimal orderTotal,
        decimal chargedTotal,
        decimal subtotal,
        decimal tax,
        string itemsJson,
        string itemNames,
        string captureHash,
        string? capturePath = null) : base(AmazonCaptureId.New())
    {
        // Null is rejected for the required strings, but empty strings are still accepted.
        OrderId = orderId ?? throw new ArgumentNullException(nameof(orderId));
        OrderDate = orderDate;
        ShipDate = shipDate;
        BilledDate = billedDate;
        OrderTotal = orderTotal;
        ChargedTotal = chargedTotal;
        Subtotal = subtotal;
        Tax = tax;
        ItemsJson = itemsJson ?? throw new ArgumentNullException(nameof(itemsJson));
        ItemNames = itemNames ?? throw new ArgumentNullException(nameof(itemNames));
        CaptureHash = captureHash ?? throw new ArgumentNullException(nameof(captureHash));
        CapturePath = capturePath;
        // Every capture starts in Captured with a fresh id and a UTC capture time.
        Status = AmazonCaptureStatus.Captured;
        CapturedAt = DateTime.UtcNow;
    }

    /// <summary>Amazon order ID</summary>
    public string OrderId { get; private set; } = null!;

    /// <summary>Date the order was placed</summary>
    public DateOnly OrderDate { get; private set; }

    /// <summary>Ship date (used for transaction matching)</summary>
    public DateOnly ShipDate { get; private set; }

    /// <summary>Date the card was billed</summary>
    public DateOnly BilledDate { get; private set; }

    /// <summary>Total order amount (may differ from charged)</summary>
    public decimal OrderTotal { get; private set; }

    /// <summary>Amount actually charged to the card (used for matching)</summary>
    public decimal ChargedTotal { get; private set; }

    /// <summary>Order subtotal before tax</summary>
    public decimal Subtotal { get; private set; }

    /// <summary>Tax amount</summary>
    public decimal Tax { get; private set; }

    /// <summary>Item details as JSON array for split creation</summary>
    public string ItemsJson { get; private set; } = null!;

    /// <summary>Comma-separated item names for fuzzy matching</summary>
    public string ItemNames { get; private set; } = null!;

    /// <summary>Path to exported JSON file</summary>
    public string? CapturePath { get; private set; }

    /// <summary>SHA256 hash of the capture file for deduplication</summary>
    public string CaptureHash { get; private set; } = null!;

    /// <summary>Current processing status</summary>
    public AmazonCaptureStatus Status { get; private set; }

    /// <summary>UTC timestamp when the capture was made</summary>
    public DateTime CapturedAt { get; private set; }

    /// <summary>Row version for optimistic concurrency control</summary>
    public uint Version { get; private set; }

    /// <summary>Composite signature for deduplication: {amount}|{dateCharged}|{orderId}</summary>
    public string Signature { get; private set; } = null!;

    /// <summary>Formatted signature: "$amount @ mm/dd/yyyy - orderId"</summary>
    public string DisplaySignature { get; private set; } = null!;

    /// <summary>Links to the matched transaction when status is Matched or SplitCreated</summary>
    public TransactionId? MatchedTransactionId { get; private set; }

    /// <summary>Creates the signature strings from the charged total, billed date, and order ID</summary>
    public void SetSignature()
    {
        // The constructor does not call this, so Signature stays null until a caller runs it.
        // Example: ChargedTotal 42.5, billed 2024-03-07, order X gives "42.50|20240307|X".
        Signature = $"{ChargedTotal:0.00}|{BilledDate:yyyyMMdd}|{OrderId}";
        // Both format strings use the current culture, so the decimal and date separators can vary
        // with the thread culture.
        DisplaySignature = $"${ChargedTotal:0.00} @ {BilledDate:MM/dd/yyyy} - {OrderId}";
    }

    /// <summary>Marks the capture as ready for splitting (exact match found)</summary>
    public void MarkAsMatched(TransactionId transactionId)
    {
        // Re-matching an already matched capture is allowed and replaces MatchedTransactionId.
        if (Status != AmazonCaptureStatus.Captured && Status != AmazonCaptureStatus.Matched)
            throw new InvalidOperationException($"Cannot match capture in status {Status}");
        Status = AmazonCaptureStatus.Matched;
        MatchedTransactionId = transactionId;
    }

    /// <summary>Marks the capture as needing manual review</summary>
    public void MarkForManualReview()
    {
        // Only a fresh capture can go to review; a matched capture cannot.
        if (Status != AmazonCaptureStatus.Captured)
            throw new InvalidOperationException($"Cannot mark capture in status {Status} for review");
        Status = AmazonCaptureStatus.ManualReview;
    }

    /// <summary>Marks the capture as processed with splits created</summary>
    public void MarkAsSplitCreated()
    {
        // Splits can be created straight from Captured without a prior match.
        if (Status != AmazonCaptureStatus.Matched && Status != AmazonCaptureStatus.Captured)
            throw new InvalidOperationException($"Cannot create splits for capture in status {Status}");
        Status = AmazonCaptureStatus.SplitCreated;
    }

    /// <summary>Dismisses the capture without processing (user skipped)</summary>
    public void Dismiss()
    {
        // Dismiss is allowed from every other status, including ManualReview and an earlier
        // Dismissed.
        if (Status == AmazonCaptureStatus.SplitCreated)
            throw new InvalidOperationException("Cannot dismiss a capture that already has splits");
        Status = AmazonCaptureStatus.Dismissed;
    }

    /// <summary>Generates the hash for a capture file</summary>
    public static string ComputeHash(string filePath)
    {
        using var sha256 = System.Security.Cryptography.SHA256.Create();
        using var stream = File.OpenRead(filePath);
        var hashBytes = sha256.ComputeHash(stream);
        // Lowercase hex, 64 characters; this must stay the same as ComputeHashFromContent so
        // stored CaptureHash values compare equal.
        return Convert.ToHexString(hashBytes).ToLowerInvariant();
    }

    /// <summary>Computes SHA256 hash from content string</summary>
    public static string ComputeHashFromContent(string content)
    {
        using var sha256 = System.Security.Cryptography.SHA256.Create();
        // Content is hashed as UTF-8, so it equals the file hash only if the file holds the same
        // UTF-8 bytes.
        var bytes = System.Text.Encoding.UTF8.GetBytes(content);
        var hashBytes = sha256.ComputeHash(bytes);
        return Convert.ToHexString(hashBytes).ToLowerInvariant();
    }
}

/// <summary>Status of a captured Amazon order</summary>
public enum AmazonCaptureStatus
{
    /// <summary>Captured but not yet matched to a transaction</summary>
    Captured = 0,

    /// <summary>Matched to a transaction (exact 1:1)</summary>
    Matched = 1,

    /// <summary>Splits have been created</summary>
    SplitCreated = 2,

    /// <summary>Needs manual matching (split payment or partial)</summary>
    ManualReview = 3,

    /// <summary>No match needed (gift card only, refund, etc.)</summary>
    Dismissed = 4
}
