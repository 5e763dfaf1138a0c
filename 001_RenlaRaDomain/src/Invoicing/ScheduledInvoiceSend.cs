/*
 * Tracks the email delivery of one invoice generated from a recurring schedule: its recipients,
 * due date, status and attempt history. Create validates and normalises the addresses. RecordSent,
 * RecordFailure, Cancel and ChangeRecipient then move the record along; each refuses to act once
 * the delivery is Sent, and each calls IncrementVersion. CanAttempt combines the status with the
 * attempt cap, and IsDueOn and IsOverdueOn compare the due date against a day the caller supplies.
 */
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Domain.Invoicing;

/// <summary>
/// Persistent delivery record for a single invoice generated from a recurring
/// invoice schedule.
/// </summary>
public class ScheduledInvoiceSend : AggregateRoot<ScheduledInvoiceSendId>
{
    /// <summary>Hard cap on delivery attempts.</summary>
    public const int MaxAttempts = 3;

    public InvoiceId InvoiceId { get; private set; } = null!;
    public RecurringInvoiceId RecurringInvoiceId { get; private set; } = null!;
    public string RecipientEmail { get; private set; } = string.Empty;
    public string? CcEmail { get; private set; }
    public string? BccEmail { get; private set; }

    /// <summary>Due date of the generated invoice.</summary>
    public DateOnly DueDate { get; private set; }

    /// <summary>
    /// Nothing sets a status at construction, so a new record starts at the enum's default value.
    /// </summary>
    public ScheduledInvoiceSendStatus Status { get; private set; }
    public int AttemptCount { get; private set; }
    /// <summary>The instant of the most recent attempt; null until the first attempt.</summary>
    public DateTime? LastAttemptAt { get; private set; }
    public string? LastError { get; private set; }
    public DateTime? SentAt { get; private set; }

    /// <summary>Whether the aggregate allows another delivery attempt right now.</summary>
    public bool CanAttempt => Status is ScheduledInvoiceSendStatus.Pending or ScheduledInvoiceSendStatus.Failed
        && AttemptCount < MaxAttempts;

    /// <summary>
    /// IsDueOn includes the due day itself, while IsOverdueOn is strict: when DueDate equals today,
    /// the send is due but not overdue.
    /// </summary>
    public bool IsDueOn(DateOnly today) => DueDate <= today;

    public bool IsOverdueOn(DateOnly today) => DueDate < today;

    private ScheduledInvoiceSend() { } // EF Core

    private ScheduledInvoiceSend(
        ScheduledInvoiceSendId id,
        InvoiceId invoiceId,
        RecurringInvoiceId recurringInvoiceId,
        string recipientEmail,
        string? ccEmail,
        string? bccEmail,
        DateOnly dueDate) : base(id)
    {
        InvoiceId = invoiceId;
        RecurringInvoiceId = recurringInvoiceId;
        RecipientEmail = recipientEmail;
        CcEmail = ccEmail;
        BccEmail = bccEmail;
        DueDate = dueDate;
    }

    public static ScheduledInvoiceSend Create(
        InvoiceId invoiceId,
        RecurringInvoiceId recurringInvoiceId,
        string recipientEmail,
        DateOnly dueDate,
        string? ccEmail = null,
        string? bccEmail = null)
    {
        Guard.NotNull(invoiceId, nameof(invoiceId));
        Guard.NotNull(recurringInvoiceId, nameof(recurringInvoiceId));
        Guard.NotNullOrWhiteSpace(recipientEmail, nameof(recipientEmail));
        Guard.MaxLength(recipientEmail, 320, nameof(recipientEmail));
        // The recipient's 320-character limit is checked before trimming. CC and BCC share one
        // normaliser and are each capped at 1000 characters after normalising.
        var cc = NormaliseCc(ccEmail);
        if (cc is not null) Guard.MaxLength(cc, 1000, nameof(cc));
        var bcc = NormaliseCc(bccEmail);
        if (bcc is not null) Guard.MaxLength(bcc, 1000, nameof(bcc));

        return new ScheduledInvoiceSend(
            ScheduledInvoiceSendId.New(),
            invoiceId,
            recurringInvoiceId,
            recipientEmail.Trim(),
            cc,
            bcc,
            dueDate);
    }

    /// <summary>
    /// Splits on commas and semicolons, trims each part and drops empty ones, then rejoins them
    /// with ", ". For example, " a; ;b " becomes "a, b". Blank input, or nothing left after
    /// splitting, gives null.
    /// </summary>
    private static string? NormaliseCc(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw)) return null;
        var parts = raw.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(p => p.Trim())
            .Where(p => p.Length > 0)
            .ToArray();
        return parts.Length > 0 ? string.Join(", ", parts) : null;
    }

    /// <summary>
    /// Does not consult CanAttempt, so a Failed send can be marked sent at any attempt count. The
    /// success also counts as an attempt and clears the last error.
    /// </summary>
    public void RecordSent(DateTime sentAt)
    {
        Guard.Require(Status != ScheduledInvoiceSendStatus.Sent, "Delivery has already been sent.");
        Guard.Require(Status != ScheduledInvoiceSendStatus.Cancelled, "Delivery was cancelled.");

        Status = ScheduledInvoiceSendStatus.Sent;
        SentAt = sentAt;
        AttemptCount++;
        LastAttemptAt = sentAt;
        LastError = null;
        IncrementVersion();
    }

    /// <summary>
    /// Records a failed attempt.
    /// </summary>
    public void RecordFailure(string error, DateTime attemptedAt)
    {
        // A Cancelled send can still record a failure, but it stays Cancelled.
        Guard.Require(Status != ScheduledInvoiceSendStatus.Sent, "Delivery has already been sent.");

        if (Status != ScheduledInvoiceSendStatus.Cancelled) Status = ScheduledInvoiceSendStatus.Failed;
        // Every failure raises the count that CanAttempt compares with MaxAttempts, even on a
        // cancelled send.
        AttemptCount++;
        LastAttemptAt = attemptedAt;
        // A blank error is recorded as "Unknown error", and a longer message keeps only its first
        // 1000 characters.
        LastError = string.IsNullOrWhiteSpace(error) ? "Unknown error" : Truncate(error, 1000);
        IncrementVersion();
    }

    /// <summary>
    /// Allowed from any state except Sent, including one that is already cancelled.
    /// </summary>
    public void Cancel()
    {
        Guard.Require(Status != ScheduledInvoiceSendStatus.Sent, "Delivery has already been sent.");
        Status = ScheduledInvoiceSendStatus.Cancelled;
        IncrementVersion();
    }

    /// <summary>
    /// Changes the recipient of a delivery that has not been sent yet.
    /// </summary>
    public void ChangeRecipient(string recipientEmail)
    {
        // Also permitted on Cancelled and Failed sends; CC and BCC are left unchanged.
        Guard.Require(Status != ScheduledInvoiceSendStatus.Sent,
            "Delivery has already been sent.");
        Guard.NotNullOrWhiteSpace(recipientEmail, nameof(recipientEmail));
        Guard.MaxLength(recipientEmail, 320, nameof(recipientEmail));
        RecipientEmail = recipientEmail.Trim();
        IncrementVersion();
    }

    /// <summary>
    /// Returns the first maxLength characters; a shorter string comes back unchanged.
    /// </summary>
    private static string Truncate(string value, int maxLength)
        => value.Length <= maxLength ? value : value[..maxLength];
}
