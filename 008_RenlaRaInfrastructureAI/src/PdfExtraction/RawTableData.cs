namespace RenlaRa.Infrastructure.AI.PdfExtraction;

/// <summary>
/// Raw table data extracted from PDF, preserving original formatting
/// for LLM to interpret and categorize
/// </summary>
public class RawTableData
{
    /// <summary>
    /// Page number where table was found (1-indexed)
    /// </summary>
    public int PageNumber { get; set; }

    /// <summary>
    /// Table index on the page (0-indexed)
    /// </summary>
    public int TableIndex { get; set; }

    /// <summary>
    /// Column headers as extracted
    /// </summary>
    public List<string> Headers { get; set; } = new();

    /// <summary>
    /// Table rows preserving original text
    /// </summary>
    public List<List<string>> Rows { get; set; } = new();

    /// <summary>
    /// Raw text representation of the table
    /// </summary>
    public string? RawText { get; set; }
}

/// <summary>
/// Raw PDF extraction result for LLM consumption (no categorization)
/// </summary>
public class RawPdfExtractionResult
{
    /// <summary>
    /// Whether extraction was successful
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Error message if extraction failed
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Extractor that was used
    /// </summary>
    public string ExtractorUsed { get; set; } = string.Empty;

    /// <summary>
    /// Full raw text from PDF
    /// </summary>
    public string FullText { get; set; } = string.Empty;

    /// <summary>
    /// Tables extracted with original structure
    /// </summary>
    public List<RawTableData> Tables { get; set; } = new();

    /// <summary>
    /// Metadata extracted from header patterns
    /// </summary>
    public PdfStatementMetadata Metadata { get; set; } = new();

    /// <summary>
    /// LLM-friendly prompt hint about formatting
    /// </summary>
    public string LlmPromptHint { get; set; } = string.Empty;

    /// <summary>
    /// Processing time in milliseconds
    /// </summary>
    public int ProcessingTimeMs { get; set; }
}
