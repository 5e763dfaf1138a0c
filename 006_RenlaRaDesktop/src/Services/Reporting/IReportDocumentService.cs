namespace RenlaRa.Desktop.Services.Reporting;

/// <summary>
/// Generates report PDF documents on demand. Registered in the container; no caller resolves it
/// by this interface yet, so it declares no members of its own.
/// </summary>
public interface IReportDocumentService
{
}
