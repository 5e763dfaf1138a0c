/*
 * Holds one invoice made by a recurring schedule, flattened for a list. It carries its number,
 * dates, status with display name and colour, and money totals. The paid and overdue flags come as
 * plain values, so the list shows them without working them out.
 */
namespace RenlaRa.Application.RecurringInvoices.DTOs;

/// <summary>
/// An invoice produced by a recurring schedule, as a list row.
/// </summary>
public record GeneratedInvoiceListItemDto
{
    public Guid InvoiceId { get; init; }
    public string InvoiceNumber { get; init; } = string.Empty;
    public DateTime IssueDate { get; init; }
    public DateTime DueDate { get; init; }
    public string Status { get; init; } = string.Empty;
    public string StatusDisplayName { get; init; } = string.Empty;
    public string StatusColor { get; init; } = string.Empty;
    public decimal Total { get; init; }
    public decimal AmountPaid { get; init; }
    public decimal AmountDue { get; init; }
    public bool IsPaid { get; init; }
    public bool IsOverdue { get; init; }
}
