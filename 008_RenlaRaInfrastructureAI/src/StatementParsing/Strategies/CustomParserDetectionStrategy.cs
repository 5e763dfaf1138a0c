/*
 * Runs a bank-statement PDF through the extraction client's custom parsers and turns a usable
 * outcome into a parse result; otherwise it returns null so another strategy can try. It checks,
 * in order, that a client was supplied and PDF extraction is enabled, that the service is
 * available, and that a parser detects the statement, before it asks for extraction. Exceptions
 * from these calls are logged as warnings and also yield null.
 */
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.AI.Models;
using RenlaRa.Application.Import.DTOs;
using RenlaRa.Infrastructure.AI.PdfExtraction;

namespace RenlaRa.Infrastructure.AI.StatementParsing.Strategies;

/// <summary>
/// Tries a custom bank-statement parser inside the PDF extraction service BEFORE the
/// generic LLM-based strategies. If no registered parser detects the statement type, or the
/// extraction returns nothing usable, returns null so the next strategy in the chain takes over.
/// </summary>
internal sealed class CustomParserDetectionStrategy : IStatementExtractionStrategy
{
    /// <summary>
    /// Optional: when the strategy is built without a client, every call returns null at once.
    /// </summary>
    private readonly IPdfExtractionClient? _pdfExtractionClient;
    private readonly ILogger<CustomParserDetectionStrategy> _logger;

    public CustomParserDetectionStrategy(
        ILogger<CustomParserDetectionStrategy> logger,
        IPdfExtractionClient? pdfExtractionClient = null)
    {
        _logger = logger;
        _pdfExtractionClient = pdfExtractionClient;
    }

    public string Name => "Custom Parser Detection";
    public int Priority => 20;

    public async Task<BankStatementParseResult?> TryExtractAsync(StatementExtractionContext context, CancellationToken ct = default)
    {
        if (_pdfExtractionClient == null || !context.PdfExtractionEnabled)
        {
            return null;
        }

        try
        {
            // If the service is unavailable, the attempt ends here without calling detection or
            // extraction.
            if (!await _pdfExtractionClient.IsServiceAvailableAsync(ct))
            {
                return null;
            }

            var detection = await _pdfExtractionClient.DetectStatementTypeAsync(context.PdfBytes, ct);
            if (!detection.Detected)
            {
                return null;
            }

            _logger.LogInformation(
                "Custom parser detected: {DisplayName} ({ParserKey}) for {Filename}",
                detection.DisplayName, detection.ParserKey, context.Filename);

            var pdfResult = await _pdfExtractionClient.ExtractStatementAsync(context.PdfBytes, context.Filename, ct);

            // A result with zero transactions still counts when it has a beginning or ending
            // balance, so a balance-only statement is returned instead of falling through.
            if (StatementParsingUtilities.IsUsableResult(pdfResult))
            {
                var result = pdfResult.ToBankStatementParseResult(_logger);
                _logger.LogInformation(
                    "Custom parser extraction successful: {Count} transactions, parser={Parser}, period {Start} to {End}",
                    result.Transactions.Count, detection.DisplayName,
                    result.StatementStartDate?.ToString("yyyy-MM-dd") ?? "N/A",
                    result.StatementEndDate?.ToString("yyyy-MM-dd") ?? "N/A");
                return result;
            }

            // Reached when extraction failed or returned neither transactions nor balances; the
            // method then falls through and returns null.
            _logger.LogWarning(
                "Custom parser {DisplayName} returned no transactions, falling back to generic extractor",
                detection.DisplayName);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Custom parser detection/extraction failed, falling back to generic extractor");
        }

        return null;
    }
}
