namespace RenlaRa.Infrastructure.AI.PdfExtraction;

/// <summary>
/// Settings for the Python PDF extraction sidecar
/// </summary>
public class PdfExtractionSettings
{
    /// <summary>
    /// URL of the Python PDF extraction service
    /// </summary>
    public string ServiceUrl { get; set; } = "http://localhost:8100";

    /// <summary>
    /// Request timeout in seconds
    /// </summary>
    public int TimeoutSeconds { get; set; } = 120;

    /// <summary>
    /// Enable PDF extraction
    /// </summary>
    public bool Enabled { get; set; } = true;
}
