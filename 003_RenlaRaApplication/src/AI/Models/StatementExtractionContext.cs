namespace RenlaRa.Application.AI.Models;

/// <summary>
/// Context required for statement extraction operations.
/// Provides the PDF bytes and metadata needed for extraction.
/// </summary>
public record StatementExtractionContext
{
    /// <summary>
    /// The PDF file content as bytes.
    /// </summary>
    public required byte[] PdfBytes { get; init; }

    /// <summary>
    /// The original filename for logging and reference.
    /// </summary>
    public required string Filename { get; init; }

    /// <summary>
    /// Whether PDF text extraction is enabled.
    /// </summary>
    public bool PdfExtractionEnabled { get; init; }

    /// <summary>
    /// Use simple single-pass vision/text extraction instead of the
    /// multi-branch supervisor workflow.
    /// </summary>
    public bool UseSimpleFlow { get; init; }
}
