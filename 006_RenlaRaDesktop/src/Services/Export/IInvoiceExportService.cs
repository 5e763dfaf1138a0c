using RenlaRa.Application.Invoices.DTOs;

namespace RenlaRa.Desktop.Services.Export;

/// <summary>
/// Formats invoice, payment, and statement data as CSV, Excel, or PDF.
/// </summary>
public interface IInvoiceExportService
{
    /// <summary>Exports the invoice list. Returns the output file path.</summary>
    Task<string> ExportInvoicesAsync(
        IReadOnlyList<InvoiceListItemDto> invoices,
        string? overridePath = null,
        CancellationToken ct = default);

    /// <summary>Exports the payment list. Returns the output file path.</summary>
    Task<string> ExportPaymentsAsync(
        IReadOnlyList<InvoicePaymentListItemDto> payments,
        string? overridePath = null,
        CancellationToken ct = default);

    /// <summary>Exports a statement report as XLSX. Returns the output file path.</summary>
    Task<string> ExportStatementXlsxAsync(
        InvoiceStatementReportDto report,
        string? overridePath = null,
        CancellationToken ct = default);

    /// <summary>Exports a statement report as PDF. Returns the output file path.</summary>
    Task<string> ExportStatementPdfAsync(
        InvoiceStatementReportDto report,
        string? overridePath = null,
        CancellationToken ct = default);
}
