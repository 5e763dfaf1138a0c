using RenlaRa.Application.Import.DTOs;

namespace RenlaRa.Application.Import.Interfaces;

/// <summary>
/// Interface for file parser implementations.
/// Each parser handles a specific file format (CSV, OFX, QIF, etc.).
/// </summary>
public interface IFileParser
{
    /// <summary>
    /// File extensions supported by this parser (e.g., [".csv", ".txt"]).
    /// </summary>
    string[] SupportedExtensions { get; }

    /// <summary>
    /// Name of the parser.
    /// </summary>
    string ParserName { get; }

    /// <summary>
    /// Description of the parser format (e.g., "Comma Separated Values").
    /// </summary>
    string Description { get; }

    /// <summary>
    /// Checks if this parser can handle the given file extension.
    /// </summary>
    /// <param name="extension">File extension including leading dot (e.g., ".csv").</param>
    bool CanParse(string extension);

    /// <summary>
    /// Parses the file stream and returns parsed transactions.
    /// </summary>
    /// <param name="stream">File content stream.</param>
    /// <param name="options">Import options including column mappings and field parsers.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task<IReadOnlyList<ParsedTransaction>> ParseAsync(
        Stream stream,
        ImportOptionsDto options,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Extracts metadata from the file without full parsing.
    /// </summary>
    /// <param name="stream">File content stream.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task<ParsedFileMetadata> ExtractMetadataAsync(
        Stream stream,
        CancellationToken cancellationToken = default);
}
