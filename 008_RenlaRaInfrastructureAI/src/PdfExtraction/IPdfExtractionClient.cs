namespace RenlaRa.Infrastructure.AI.PdfExtraction;

/// <summary>
/// Client for the Python PDF extraction sidecar (pdfplumber) at PdfExtractionSettings.ServiceUrl.
/// </summary>
public interface IPdfExtractionClient
{
    Task<bool> IsServiceAvailableAsync(CancellationToken cancellationToken = default);

    Task<IReadOnlyList<string>> GetAvailableExtractorsAsync(CancellationToken cancellationToken = default);

    /// <summary>Transactions, balances and sections as the sidecar's extractors read them.</summary>
    Task<PdfExtractionResult> ExtractAsync(
        byte[] pdfBytes,
        string filename,
        string? accountType = null,
        CancellationToken cancellationToken = default);

    /// <summary>Full text and raw tables, for an LLM to read; maxPages limits the pages read.</summary>
    Task<RawPdfExtractionResult> ExtractRawAsync(
        byte[] pdfBytes,
        string filename,
        int? maxPages = null,
        CancellationToken cancellationToken = default,
        string? accountType = null);

    Task<BankFingerprintResult?> GetBankFingerprintAsync(byte[] pdfBytes, CancellationToken cancellationToken = default);

    /// <summary>Runs a generated parser script (def extract(pdf_bytes)) over the PDF; null when it could not run.</summary>
    Task<PdfExtractionResult?> ExtractWithCustomScriptAsync(
        byte[] pdfBytes,
        string scriptContent,
        CancellationToken cancellationToken = default);

    /// <summary>Asks the sidecar's registered bank parsers whether one recognises the statement.</summary>
    Task<StatementDetectionResult> DetectStatementTypeAsync(byte[] pdfBytes, CancellationToken cancellationToken = default);

    /// <summary>Extracts with the bank parser DetectStatementTypeAsync found.</summary>
    Task<PdfExtractionResult> ExtractStatementAsync(
        byte[] pdfBytes,
        string filename,
        CancellationToken cancellationToken = default);
}
