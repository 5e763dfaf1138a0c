namespace RenlaRa.Domain.Amazon;

using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

/// <summary>
/// Represents a captured Amazon order from the billing extractor.
/// This is an intermediate record that gets matched to bank transactions.
///
/// Lifecycle:
/// 1. Captured - extractor finds order on Amazon order page
/// 2. Matched - matching engine links to a bank transaction
/// 3. SplitCreated - user has applied the invoice to the transaction
/// </summary>
public class AmazonCapture : AggregateRoot<AmazonCaptureId>
{
    /// <summary>
    /// Used only for materialisation, with no validation. Loaded state is taken as stored.
    /// </summary>
    private AmazonCapture() { } // EF Core

    private AmazonCapture(
        AmazonCaptureId id,
        string orderId,
        DateOnly invoiceDate,
        decimal amountCharged,
        string htmlContentHash,
        string? shipmentId = null,
        string? cardLast4 = null) : base(id)
    {
        Guard.NotNullOrWhiteSpace(orderId);
        Guard.MaxLength(orderId, 50);
        // Zero is rejected along with negatives.
        Guard.Require(amountCharged > 0, "Amount charged must be positive.");
        Guard.NotNullOrWhiteSpace(htmlContentHash);

        // Identifiers are stored trimmed, matching the trimming done inside the signature.
        OrderId = orderId.Trim();
        ShipmentId = shipmentId?.Trim();
        InvoiceDate = invoiceDate;
        AmountCharged = amountCharged;
        CardLast4 = cardLast4?.Trim();
        HtmlContentHash = htmlContentHash;
        // The signature covers order, date, amount and shipment only. Card digits and HTML are
        // left out, so the same order captured again from a changed page still collides.
        CaptureSignature = GenerateCaptureSignature(orderId, invoiceDate, amountCharged, shipmentId);
        CapturedAt = DateTime.UtcNow;
        Status = AmazonCaptureStatus.Captured;
    }

    /// <summary>Creates a new Amazon capture from extractor data.</summary>
    public static AmazonCapture Create(
        string orderId,
        DateOnly invoiceDate,
        decimal amountCharged,
        string htmlContent,
        string? shipmentId = null,
        string? cardLast4 = null)
    {
        // The hash is taken over the raw HTML, so any byte change, including whitespace, gives a
        // different hash.
        var htmlHash = ComputeHtmlHash(htmlContent);
        return new AmazonCapture(
            AmazonCaptureId.New(),
            orderId,
            invoiceDate,
            amountCharged,
            htmlHash,
            shipmentId,
            cardLast4);
    }

    /// <summary>Unique signature for duplicate detection (OrderId + Date + Amount).</summary>
    public string CaptureSignature { get; private set; } = null!;

    /// <summary>Amazon Order ID.</summary>
    public string OrderId { get; private set; } = null!;

    /// <summary>Amazon Shipment ID if this is shipment-level.</summary>
    public string? ShipmentId { get; private set; }

    /// <summary>Invoice date from Amazon.</summary>
    public DateOnly InvoiceDate { get; private set; }

    /// <summary>Total amount charged.</summary>
    public decimal AmountCharged { get; private set; }

    /// <summary>Last 4 digits of payment card (from page).</summary>
    public string? CardLast4 { get; private set; }

    /// <summary>SHA-256 hash of the captured HTML for deduplication.</summary>
    public string HtmlContentHash { get; private set; } = null!;

    /// <summary>When this capture was recorded.</summary>
    public DateTime CapturedAt { get; private set; }

    /// <summary>Current status in the matching lifecycle.</summary>
    public AmazonCaptureStatus Status { get; private set; }

    /// <summary>The matched transaction. Null until matched.</summary>
    public TransactionId? MatchedTransactionId { get; private set; }

    /// <summary>Match confidence score (0-100). Null until matched.</summary>
    public int? MatchConfidence { get; private set; }

    /// <summary>Match notes explaining the match. Null until matched.</summary>
    public string? MatchNotes { get; private set; }

    /// <summary>When this capture was matched to a transaction. Null until matched.</summary>
    public DateTime? MatchedAt { get; private set; }

    /// <summary>True if the capture has been matched or flagged for manual review.</summary>
    public bool IsMatched => Status.IsCompleted();

    /// <summary>True if the capture can still be matched to a transaction.</summary>
    public bool CanMatch => Status.CanMatch();

    /// <summary>True if a split can be created from this capture.</summary>
    public bool CanCreateSplit => Status.CanCreateSplit();

    /// <summary>Records that this capture was matched to a transaction.</summary>
    public void RecordMatch(TransactionId transactionId, int confidence, string? notes = null)
    {
        // Allowed only from Captured or ManualReview. A second match on a Matched capture fails
        // rather than replacing the first.
        Guard.Require(CanMatch, "Cannot match capture in current status.");
        Guard.NotNull(transactionId);
        // Bounds are inclusive, so 0 and 100 are both accepted.
        Guard.Require(confidence >= 0 && confidence <= 100, "Confidence must be between 0 and 100.");

        MatchedTransactionId = transactionId;
        MatchConfidence = confidence;
        MatchNotes = notes?.Trim();
        MatchedAt = DateTime.UtcNow;
        Status = AmazonCaptureStatus.Matched;
        IncrementVersion();
    }

    /// <summary>Marks that a split has been created from this capture.</summary>
    public void MarkSplitCreated()
    {
        // Only Matched captures qualify, so a match must be recorded before a split.
        Guard.Require(CanCreateSplit, "Cannot create split in current status.");

        Status = AmazonCaptureStatus.SplitCreated;
        IncrementVersion();
    }

    /// <summary>Marks this capture for manual review.</summary>
    public void MarkForManualReview(string? reason = null)
    {
        // Matched and ManualReview return without change, so notes from a match are never
        // overwritten here. Every other status, including SplitCreated and Dismissed, moves to
        // ManualReview.
        if (Status.IsCompleted()) return;

        Status = AmazonCaptureStatus.ManualReview;
        // Replaces any earlier notes. A null reason clears them.
        MatchNotes = reason?.Trim();
        IncrementVersion();
    }

    /// <summary>Marks this capture as dismissed (no match expected).</summary>
    public void Dismiss(string? reason = null)
    {
        // No status check here, so a capture can be dismissed from any status. The match fields
        // are kept, and only the notes change.
        Status = AmazonCaptureStatus.Dismissed;
        MatchNotes = reason?.Trim();
        IncrementVersion();
    }

    /// <summary>Clears the match (e.g., if user unmatches).</summary>
    public void ClearMatch()
    {
        // Only Captured is restored, so a capture that was split or dismissed cannot be reopened
        // here.
        Guard.Require(Status == AmazonCaptureStatus.Matched || Status == AmazonCaptureStatus.ManualReview,
            "Can only clear match from Matched or ManualReview status.");

        MatchedTransactionId = null;
        MatchConfidence = null;
        MatchNotes = null;
        MatchedAt = null;
        Status = AmazonCaptureStatus.Captured;
        IncrementVersion();
    }

    /// <summary>Generates a unique signature for duplicate detection.</summary>
    public static string GenerateCaptureSignature(string orderId, DateOnly invoiceDate, decimal amount, string? shipmentId = null)
    {
        // Amounts are fixed to two decimals, so 12.5 and 12.50 give the same signature. The date
        // is always in yyyy-MM-dd, e.g. "123|2024-03-05|12.50".
        var composite = $"{orderId.Trim()}|{invoiceDate:yyyy-MM-dd}|{amount:F2}";
        // The shipment part is added only when present, so a whitespace-only shipment id gives the
        // same signature as none.
        if (!string.IsNullOrWhiteSpace(shipmentId))
            composite += $"|{shipmentId.Trim()}";

        using var sha256 = System.Security.Cryptography.SHA256.Create();
        var hashBytes = sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(composite));
        // Base64 of a 32-byte SHA-256 digest is always 44 characters.
        return Convert.ToBase64String(hashBytes);
    }

    /// <summary>Computes SHA-256 hash of HTML content for deduplication.</summary>
    public static string ComputeHtmlHash(string htmlContent)
    {
        // Empty or whitespace-only HTML is rejected before hashing.
        Guard.NotNullOrWhiteSpace(htmlContent);

        using var sha256 = System.Security.Cryptography.SHA256.Create();
        var hashBytes = sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(htmlContent));
        return Convert.ToBase64String(hashBytes);
    }
}

/// <summary>Strongly-typed identifier for <see cref="AmazonCapture"/>.</summary>
public record AmazonCaptureId : Common.GuidStronglyTypedId
{
    public AmazonCaptureId(Guid value) : base(value) { }

    public static AmazonCaptureId New() => new(Guid.NewGuid());
    /// <summary>
    /// Empty wraps Guid.Empty and is distinct from any id made by New.
    /// </summary>
    public static AmazonCaptureId Empty => new(Guid.Empty);
}
