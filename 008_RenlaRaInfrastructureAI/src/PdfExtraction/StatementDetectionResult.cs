using System.Text.Json.Serialization;

namespace RenlaRa.Infrastructure.AI.PdfExtraction;

/// <summary>
/// Mirror of the Python sidecar's StatementDetectionResult. Tells the Import layer
/// which bank parser to dispatch to.
/// </summary>
public record StatementDetectionResult(
    bool Detected,
    string ParserKey,
    string DisplayName);
