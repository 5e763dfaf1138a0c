namespace RenlaRa.Domain.Invoicing;

/// <summary>
/// Extension methods for InvoiceStatus.
/// </summary>
public static class InvoiceStatusExtensions
{
    /// <summary>
    /// Gets a display name for the status.
    /// </summary>
    public static string GetDisplayName(this InvoiceStatus status) => status switch
    {
        InvoiceStatus.Draft => "Draft",
        InvoiceStatus.Sent => "Sent",
        InvoiceStatus.Viewed => "Viewed",
        InvoiceStatus.PartiallyPaid => "Partially Paid",
        InvoiceStatus.Paid => "Paid",
        InvoiceStatus.Overdue => "Overdue",
        InvoiceStatus.Cancelled => "Cancelled",
        _ => status.ToString()
    };

    /// <summary>
    /// Gets a color hex for UI display.
    /// </summary>
    public static string GetStatusColor(this InvoiceStatus status) => status switch
    {
        InvoiceStatus.Draft => "#6B7280",           // Gray
        InvoiceStatus.Sent => "#3B82F6",            // Blue
        InvoiceStatus.Viewed => "#8B5CF6",          // Purple
        InvoiceStatus.PartiallyPaid => "#F59E0B",   // Amber
        InvoiceStatus.Paid => "#10B981",            // Green
        InvoiceStatus.Overdue => "#EF4444",          // Red
        InvoiceStatus.Cancelled => "#9CA3AF",        // Muted gray
        _ => "#6B7280"
    };

    /// <summary>
    /// Check if invoice can be edited in this status.
    /// </summary>
    public static bool CanEdit(this InvoiceStatus status) => status == InvoiceStatus.Draft;

    /// <summary>
    /// Check if invoice can be sent in this status.
    /// </summary>
    public static bool CanSend(this InvoiceStatus status) => status == InvoiceStatus.Draft;

    /// <summary>
    /// Check if invoice can be cancelled in this status.
    /// </summary>
    public static bool CanCancel(this InvoiceStatus status) => 
        status is InvoiceStatus.Draft or InvoiceStatus.Sent or InvoiceStatus.Viewed or InvoiceStatus.Overdue;

    /// <summary>
    /// Check if payments can be applied in this status.
    /// </summary>
    public static bool CanAcceptPayment(this InvoiceStatus status) =>
        status is InvoiceStatus.Sent or InvoiceStatus.Viewed or InvoiceStatus.PartiallyPaid or InvoiceStatus.Overdue;

    /// <summary>
    /// True if the invoice's terminal outcome is yet to be reached. Drafts,
    /// sent-and-unpaid and partially-paid invoices are open; fully-paid and
    /// cancelled invoices are closed.
    /// </summary>
    public static bool IsOpen(this InvoiceStatus status) =>
        status is not (InvoiceStatus.Paid or InvoiceStatus.Cancelled);

    /// <summary>
    /// True once the invoice has been committed to the books — i.e. any
    /// status except Draft.
    /// </summary>
    public static bool IsFinalized(this InvoiceStatus status) =>
        status != InvoiceStatus.Draft;

    /// <summary>
    /// True if reverting this invoice to draft is allowed; only sent
    /// invoices can be reverted.
    /// </summary>
    public static bool CanRevertToDraft(this InvoiceStatus status) =>
        status == InvoiceStatus.Sent;
}
