/*
 * Sealed record holding a customer statement: optional period bounds, invoiced, paid and
 * outstanding totals, and its rows.
 */
namespace RenlaRa.Application.Invoices.DTOs;

public sealed record InvoiceStatementReportDto
{
    public string CustomerName { get; init; } = string.Empty;
    /// <summary>
    /// Nullable, so either end of the period may be left unspecified.
    /// </summary>
    public DateTime? PeriodStart { get; init; }
    public DateTime? PeriodEnd { get; init; }
    public decimal TotalInvoiced { get; init; }
    public decimal TotalPaid { get; init; }
    public decimal TotalOutstanding { get; init; }
    public IReadOnlyList<InvoiceStatementRowDto> Rows { get; init; } =
        Array.Empty<InvoiceStatementRowDto>();
}
