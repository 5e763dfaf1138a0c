namespace RenlaRa.Application.Invoices.Queries.GetInvoiceWidgetData;

/// <summary>
/// DTO for invoice widget data on the dashboard.
/// </summary>
public record InvoiceWidgetDataDto
{
    public IReadOnlyList<DraftInvoiceDto> DraftInvoices { get; init; } = [];
    /// <summary>
    /// May be larger than the number of DraftInvoices, which holds at most five rows.
    /// </summary>
    public int TotalDraftCount { get; init; }
    /// <summary>
    /// Sum over all recent drafts, not only those listed.
    /// </summary>
    public decimal TotalDraftAmount { get; init; }
    /// <summary>
    /// Holds at most five rows and can include overdue schedules.
    /// </summary>
    public IReadOnlyList<UpcomingScheduledInvoiceDto> UpcomingInvoices { get; init; } = [];
}

/// <summary>
/// Draft invoice for the invoice widget.
/// </summary>
public record DraftInvoiceDto
{
    public Guid InvoiceId { get; init; }
    public string InvoiceNumber { get; init; } = string.Empty;
    public string CustomerName { get; init; } = string.Empty;
    public decimal Total { get; init; }
    public DateTime IssueDate { get; init; }
}
