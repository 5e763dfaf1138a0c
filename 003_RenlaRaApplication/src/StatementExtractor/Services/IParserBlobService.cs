using RenlaRa.Application.StatementExtractor.DTOs;

namespace RenlaRa.Application.StatementExtractor.Services;

/// <summary>
/// Service for managing parser scripts in Azure Blob Storage shared library.
/// </summary>
public interface IParserBlobService
{
    /// <summary>
    /// Uploads a parser script to the shared library.
    /// </summary>
    Task<string> UploadParserAsync(string fingerprint, string scriptContent, Dictionary<string, string> metadata, CancellationToken ct = default);

    /// <summary>
    /// Downloads a parser script from the shared library.
    /// </summary>
    Task<AzureParserCheckResult> DownloadParserAsync(string fingerprint, CancellationToken ct = default);

    /// <summary>
    /// Checks if a parser exists in the shared library.
    /// </summary>
    Task<AzureParserCheckResult> ParserExistsAsync(string fingerprint, CancellationToken ct = default);

    /// <summary>
    /// Validates that Azure Blob Storage is properly configured.
    /// </summary>
    Task<bool> IsConfiguredAsync(CancellationToken ct = default);
}
