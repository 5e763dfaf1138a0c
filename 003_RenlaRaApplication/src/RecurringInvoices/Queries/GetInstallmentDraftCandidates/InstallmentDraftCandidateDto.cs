namespace RenlaRa.Application.RecurringInvoices.Queries.GetInstallmentDraftCandidates;

/// <summary>A draft invoice that could still become an instalment of an ongoing plan.</summary>
public record InstallmentDraftCandidateDto
{
    public Guid InvoiceId { get; init; }
    /// <summary>
    /// Defaults to empty rather than null, so callers need no null check.
    /// </summary>
    public string InvoiceNumber { get; init; } = string.Empty;
    public DateTime IssueDate { get; init; }
    /// <summary>
    /// Only the amount of the invoice total is carried; its currency is dropped.
    /// </summary>
    public decimal Total { get; init; }
}
