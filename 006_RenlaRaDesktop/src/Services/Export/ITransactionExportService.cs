/*
 * Declares writing one TransactionExportData to a caller-chosen file path as CSV, PDF or XLSX.
 */
namespace RenlaRa.Desktop.Services.Export;

public interface ITransactionExportService
{
    Task ExportToCsvAsync(TransactionExportData data, string filePath);
    Task ExportToPdfAsync(TransactionExportData data, string filePath);
    Task ExportToXlsxAsync(TransactionExportData data, string filePath);
}
