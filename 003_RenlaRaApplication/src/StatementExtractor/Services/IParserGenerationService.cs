using RenlaRa.Application.StatementExtractor.DTOs;

namespace RenlaRa.Application.StatementExtractor.Services;

/// <summary>
/// Service for generating JavaScript parser scripts via AI providers.
/// </summary>
public interface IParserGenerationService
{
    /// <summary>
    /// Extracts initial data from a PDF statement (type prediction + pattern extraction).
    /// </summary>
    Task<InitialExtractionResult> ExtractInitialDataAsync(byte[] pdfBytes, IProgress<ParserGenerationProgress>? progress = null, CancellationToken ct = default);

    /// <summary>
    /// Generates a JavaScript parser for a bank statement.
    /// </summary>
    Task<ParserGenerationResult> GenerateParserAsync(
        byte[] pdfBytes,
        string bankName,
        string accountType,
        string fingerprint,
        InterviewResult? interviewResult = null,
        string? userFeedback = null,
        string? previousScript = null,
        IProgress<ParserGenerationProgress>? progress = null,
        CancellationToken ct = default);

    /// <summary>
    /// Validates a generated parser script by executing it and comparing output against expected values.
    /// </summary>
    Task<ParserValidationResult> ValidateParserAsync(
        string scriptContent,
        byte[] pdfBytes,
        CancellationToken ct = default);

    /// <summary>
    /// Indicates whether more than one AI provider is available for parser generation.
    /// </summary>
    bool HasMultipleProviders { get; }

    /// <summary>
    /// Names of available AI providers (e.g. "Claude", "Ollama").
    /// </summary>
    IReadOnlyList<string> AvailableProviders { get; }
}
