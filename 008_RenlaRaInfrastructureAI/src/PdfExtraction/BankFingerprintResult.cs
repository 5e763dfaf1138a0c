using System.Text.Json.Serialization;

namespace RenlaRa.Infrastructure.AI.PdfExtraction;

/// <summary>
/// Mirror of the Python sidecar's Bank fingerprint output. The fingerprint is a
/// self-describing string the LLM can use to organize categorized data downstream.
/// </summary>
public record BankFingerprintResult(
    string Fingerprint,
    string BankName,
    string AccountType,
    List<string> MarkersFound,
    double Confidence);
