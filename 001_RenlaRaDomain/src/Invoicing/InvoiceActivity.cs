namespace RenlaRa.Domain.Invoicing;

using RenlaRa.Domain.Common;

/// <summary>
/// Custom ID type for InvoiceActivity entities.
/// </summary>
public readonly record struct InvoiceActivityId(Guid Value)
{
    public static InvoiceActivityId New() => new(Guid.NewGuid());
    public static InvoiceActivityId From(Guid value) => new(value);
    public static InvoiceActivityId Parse(string value) => new(Guid.Parse(value));
    public static InvoiceActivityId Empty => new(Guid.Empty);
    public bool IsEmpty => Value == Guid.Empty;

    public override string ToString() => Value.ToString();
    public static implicit operator Guid(InvoiceActivityId id) => id.Value;
    public static explicit operator InvoiceActivityId(Guid value) => new(value);
}

/// <summary>
/// Represents an activity/event related to an invoice.
/// Used to track the history of an invoice from creation to payment.
/// </summary>
public class InvoiceActivity : Entity<InvoiceActivityId>
{
    /// <summary>
    /// The invoice this activity belongs to.
    /// </summary>
    public InvoiceId InvoiceId { get; private set; }

    /// <summary>
    /// Type of activity.
    /// </summary>
    public InvoiceActivityType ActivityType { get; private set; }

    /// <summary>
    /// Description of the activity.
    /// </summary>
    public string Description { get; private set; } = string.Empty;

    /// <summary>
    /// Additional details (optional).
    /// </summary>
    public string? Details { get; private set; }

    /// <summary>
    /// When the activity occurred.
    /// </summary>
    public DateTime OccurredAt { get; private set; }

    /// <summary>
    /// Parameterless constructor exists only so EF Core can materialize rows; it skips the guards,
    /// so loaded rows are not re-validated.
    /// </summary>
    private InvoiceActivity() { } // EF Core

    private InvoiceActivity(
        InvoiceActivityId id,
        InvoiceId invoiceId,
        InvoiceActivityType activityType,
        string description) : base(id)
    {
        // Every factory funnels through here, so a null invoice id or a blank description always
        // throws, including generic Record calls.
        Guard.NotNull(invoiceId, nameof(invoiceId));
        Guard.NotNullOrWhiteSpace(description, nameof(description));

        InvoiceId = invoiceId;
        ActivityType = activityType;
        Description = description;
        // The timestamp is taken at construction in UTC, not passed in, so an activity always
        // records when it was created rather than when the event happened.
        OccurredAt = DateTime.UtcNow;
    }

    /// <summary>
    /// Records the creation of an invoice.
    /// </summary>
    public static InvoiceActivity RecordCreated(InvoiceId invoiceId, string invoiceNumber) =>
        new(InvoiceActivityId.New(), invoiceId, InvoiceActivityType.Created, $"Invoice {invoiceNumber} created");

    /// <summary>
    /// Records the invoice being sent.
    /// </summary>
    public static InvoiceActivity RecordSent(InvoiceId invoiceId, string? customerEmail = null)
    {
        // Only null switches to the "marked as sent" text; an empty email string still produces
        // "Invoice sent to " with nothing after it.
        var description = customerEmail is not null
            ? $"Invoice sent to {customerEmail}"
            : "Invoice marked as sent";
        return new InvoiceActivity(InvoiceActivityId.New(), invoiceId, InvoiceActivityType.Sent, description);
    }

    /// <summary>
    /// Records a payment being received.
    /// </summary>
    public static InvoiceActivity RecordPayment(InvoiceId invoiceId, decimal amount, decimal newBalance)
    {
        // Exact decimal comparison: a balance of 0.00 counts as fully paid, but any nonzero
        // remainder, even negative from an overpayment, yields a PaymentReceived entry.
        var description = newBalance == 0
            ? $"Payment of {amount:C} received - Invoice fully paid"
            : $"Payment of {amount:C} received - Balance: {newBalance:C}";
        // The activity type must follow the same zero test as the description so a "fully paid"
        // message is never stored under PaymentReceived.
        var activityType = newBalance == 0
            ? InvoiceActivityType.FullyPaid
            : InvoiceActivityType.PaymentReceived;
        return new InvoiceActivity(InvoiceActivityId.New(), invoiceId, activityType, description);
    }

    /// <summary>
    /// Records the invoice becoming overdue.
    /// </summary>
    public static InvoiceActivity RecordOverdue(InvoiceId invoiceId, DateTime dueDate) =>
        new(InvoiceActivityId.New(), invoiceId, InvoiceActivityType.BecameOverdue,
            $"Invoice became overdue (was due {dueDate:MMM d, yyyy})");

    /// <summary>
    /// Records the invoice being voided.
    /// </summary>
    public static InvoiceActivity RecordVoided(InvoiceId invoiceId, string? reason = null)
    {
        // Like RecordSent, only null drops the reason; an empty reason yields "Invoice voided: "
        // with a trailing colon.
        var description = reason is not null
            ? $"Invoice voided: {reason}"
            : "Invoice voided";
        return new InvoiceActivity(InvoiceActivityId.New(), invoiceId, InvoiceActivityType.Voided, description);
    }

    /// <summary>
    /// Records a generic activity.
    /// </summary>
    public static InvoiceActivity Record(
        InvoiceId invoiceId,
        InvoiceActivityType activityType,
        string description,
        string? details = null)
    {
        // Details is set through the initializer after the guarded constructor runs; it is not
        // validated and may be null or blank.
        return new InvoiceActivity(InvoiceActivityId.New(), invoiceId, activityType, description)
        {
            Details = details
        };
    }
}

/// <summary>
/// Extension methods for InvoiceActivityType.
/// </summary>
public static class InvoiceActivityTypeExtensions
{
    /// <summary>
    /// Gets the display name for an activity type.
    /// </summary>
    public static string GetDisplayName(this InvoiceActivityType type) => type switch
    {
        InvoiceActivityType.Created => "Created",
        InvoiceActivityType.Updated => "Updated",
        InvoiceActivityType.Sent => "Sent",
        InvoiceActivityType.Viewed => "Viewed",
        InvoiceActivityType.PaymentReceived => "Payment Received",
        InvoiceActivityType.FullyPaid => "Fully Paid",
        InvoiceActivityType.BecameOverdue => "Became Overdue",
        InvoiceActivityType.Voided => "Voided",
        InvoiceActivityType.ReminderSent => "Reminder Sent",
        InvoiceActivityType.LineItemAdded => "Line Item Added",
        InvoiceActivityType.LineItemRemoved => "Line Item Removed",
        InvoiceActivityType.PdfGenerated => "PDF Generated",
        InvoiceActivityType.NoteAdded => "Note Added",
        InvoiceActivityType.PaymentUpdated => "Payment Updated",
        InvoiceActivityType.PaymentRemoved => "Payment Removed",
        InvoiceActivityType.Finalized => "Finalized",
        _ => type.ToString()
    };

    /// <summary>
    /// Gets the icon name for an activity type.
    /// </summary>
    public static string GetIcon(this InvoiceActivityType type) => type switch
    {
        InvoiceActivityType.Created => "DocumentAdd",
        InvoiceActivityType.Updated => "Edit",
        InvoiceActivityType.Sent => "Send",
        InvoiceActivityType.Viewed => "Eye",
        InvoiceActivityType.PaymentReceived => "Money",
        InvoiceActivityType.FullyPaid => "CheckmarkCircle",
        InvoiceActivityType.BecameOverdue => "Warning",
        InvoiceActivityType.Voided => "Dismiss",
        InvoiceActivityType.ReminderSent => "Mail",
        InvoiceActivityType.LineItemAdded => "Add",
        InvoiceActivityType.LineItemRemoved => "Subtract",
        InvoiceActivityType.PdfGenerated => "DocumentPdf",
        InvoiceActivityType.NoteAdded => "Note",
        InvoiceActivityType.PaymentUpdated => "Edit",
        InvoiceActivityType.PaymentRemoved => "Delete",
        InvoiceActivityType.Finalized => "LockClosed",
        _ => "Document"
    };
}
