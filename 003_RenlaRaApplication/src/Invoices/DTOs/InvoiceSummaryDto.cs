/*
 * Holds aggregate invoice figures: total and per-status counts, plus the unpaid and overdue amount
 * totals.
 */
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.Invoices.DTOs;

public record InvoiceSummaryDto
{
    public int TotalInvoices { get; init; }
    public int DraftCount { get; init; }
    public int SentCount { get; init; }
    public int PaidCount { get; init; }
    public int OverdueCount { get; init; }
    public decimal TotalUnpaidAmount { get; init; }
    public decimal TotalOverdueAmount { get; init; }
    /// <summary>
    /// Starts as an empty, writable dictionary, so it is not null unless set to null.
    /// </summary>
    public IDictionary<InvoiceStatus, int> StatusCounts { get; init; } = new Dictionary<InvoiceStatus, int>();
}
