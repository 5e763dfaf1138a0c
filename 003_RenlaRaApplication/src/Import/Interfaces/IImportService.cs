using RenlaRa.Application.Import.Commands.ExecuteImport;
using RenlaRa.Application.Import.DTOs;

namespace RenlaRa.Application.Import.Interfaces;

/// <summary>
/// Main service for importing transactions from files.
/// </summary>
public interface IImportService
{
    /// <summary>
    /// Parses a file and shows preview of what will be imported.
    /// </summary>
    /// <param name="stream">The file stream.</param>
    /// <param name="fileName">The original file name.</param>
    /// <param name="accountId">The target account ID.</param>
    /// <param name="options">Import options (mapping, format, etc.).</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task<ImportPreviewDto> PreviewAsync(
        Stream stream,
        string fileName,
        Guid accountId,
        ImportOptionsDto options,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Executes the import after user confirms preview.
    /// </summary>
    /// <param name="stream">The file stream.</param>
    /// <param name="fileName">The original file name.</param>
    /// <param name="accountId">The target account ID.</param>
    /// <param name="options">Import options.</param>
    /// <param name="selectedRows">Optional list of row numbers to import (for partial import).</param>
    /// <param name="accountNumberFromFile">Optional account number extracted from statement header.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task<ImportResultDto> ImportAsync(
        Stream stream,
        string fileName,
        Guid accountId,
        ImportOptionsDto options,
        IReadOnlyList<int>? selectedRows = null,
        IReadOnlyDictionary<int, CategoryOverrideDto>? categoryOverrides = null,
        string? accountNumberFromFile = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets list of supported file extensions.
    /// </summary>
    IReadOnlyList<string> GetSupportedExtensions();

    /// <summary>
    /// Gets supported import formats with descriptions (for UI display).
    /// </summary>
    IReadOnlyList<ImportFormatDto> GetSupportedFormats();

    /// <summary>
    /// Checks if a file is supported based on its extension.
    /// </summary>
    bool IsSupported(string fileName);
}
