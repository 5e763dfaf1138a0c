using RenlaRa.Application.StatementProcessing.Models;

namespace RenlaRa.Application.StatementProcessing.Interfaces;

/// <summary>
/// Orchestrates the complete statement processing workflow.
/// </summary>
public interface IStatementProcessor
{
    /// <summary>
    /// Process a statement file and extract transactions.
    /// </summary>
    /// <param name="fileContent">Raw file content.</param>
    /// <param name="fileName">Original file name.</param>
    /// <param name="options">Processing options.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Processing result with extracted transactions.</returns>
    Task<StatementProcessingResult> ProcessStatementAsync(
        byte[] fileContent,
        string fileName,
        StatementProcessingOptions? options = null,
        CancellationToken ct = default);

    /// <summary>
    /// Extract metadata from a statement file without full processing.
    /// </summary>
    /// <param name="fileContent">Raw file content.</param>
    /// <param name="fileName">Original file name.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Extracted metadata.</returns>
    Task<StatementMetadata> ExtractMetadataAsync(
        byte[] fileContent,
        string fileName,
        CancellationToken ct = default);

    /// <summary>
    /// Check if AI processing is available.
    /// </summary>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>True if AI is available.</returns>
    Task<bool> IsAIAvailableAsync(CancellationToken ct = default);

    /// <summary>
    /// Get the currently active AI provider name.
    /// </summary>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Provider name or null if none available.</returns>
    Task<string?> GetActiveProviderNameAsync(CancellationToken ct = default);

    /// <summary>
    /// Get supported file extensions.
    /// </summary>
    IReadOnlyList<string> SupportedExtensions { get; }

    /// <summary>
    /// Check if a file type is supported.
    /// </summary>
    /// <param name="fileName">File name to check.</param>
    /// <returns>True if supported.</returns>
    bool IsSupported(string fileName);
}
