namespace RenlaRa.Infrastructure.AI.PdfExtraction;

/// <summary>
/// Options for PDF extraction
/// </summary>
public class PdfExtractionOptions
{
    /// <summary>
    /// Whether to use OCR (for scanned PDFs)
    /// </summary>
    public bool UseOcr { get; set; } = false;

    /// <summary>
    /// Preferred extractor
    /// </summary>
    public string? Extractor { get; set; }

    /// <summary>
    /// Whether to return raw tables
    /// </summary>
    public bool IncludeRawTables { get; set; } = false;

    /// <summary>
    /// Maximum pages to process
    /// </summary>
    public int? MaxPages { get; set; }
}
