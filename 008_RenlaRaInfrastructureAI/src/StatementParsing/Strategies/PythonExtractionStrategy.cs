/*
 * Runs the PDF extraction service's general extractor, with no custom script, when the context
 * asks for the simple flow and PDF extraction is enabled. It returns the converted result only
 * when the service reports success with at least one transaction. In every other case, and on any
 * exception, it logs a warning or returns quietly, and the result is null.
 */
using Microsoft.Extensions.Logging;

using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.AI.Models;
using RenlaRa.Application.Import.DTOs;
using RenlaRa.Infrastructure.AI.PdfExtraction;

namespace RenlaRa.Infrastructure.AI.StatementParsing.Strategies;

internal sealed class PythonExtractionStrategy : IStatementExtractionStrategy
{
    private readonly IPdfExtractionClient? _pdfExtractionClient;
    private readonly ILogger<PythonExtractionStrategy> _logger;

    public PythonExtractionStrategy(
        ILogger<PythonExtractionStrategy> logger,
        IPdfExtractionClient? pdfExtractionClient = null)
    {
        _logger = logger;
        _pdfExtractionClient = pdfExtractionClient;
    }

    public string Name => "Python Extractor";
    public int Priority => 30;

    public async Task<BankStatementParseResult?> TryExtractAsync(StatementExtractionContext context, CancellationToken ct = default)
    {
        // All three conditions must hold: simple flow requested, a client injected, and PDF
        // extraction enabled. Otherwise nothing is sent to the service.
        if (!context.UseSimpleFlow || _pdfExtractionClient == null || !context.PdfExtractionEnabled)
            return null;

        try
        {
            // An unavailable service returns null at once, without a warning being logged.
            if (!await _pdfExtractionClient.IsServiceAvailableAsync(ct))
                return null;

            _logger.LogInformation("Running simple extraction for {Filename}: Python extractor only", context.Filename);

            var extractorResult = await _pdfExtractionClient.ExtractAsync(context.PdfBytes, context.Filename, null, ct);

            // The extractor's own Success flag and a non-empty transaction list are both required.
            // A successful run with zero transactions is treated as a miss, and null is returned.
            if (extractorResult.Success && extractorResult.Transactions.Count > 0)
            {
                var fastResult = extractorResult.ToBankStatementParseResult(_logger);
                _logger.LogInformation("Simple extraction successful: {Count} transactions, confidence={Confidence:F2}",
                    fastResult.Transactions.Count, fastResult.Confidence);

                return fastResult;
            }

            _logger.LogWarning("Python extractor returned no transactions, falling back to Gemini/LLM");
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Simple extraction failed, falling back to Gemini/LLM");
        }

        return null;
    }
}
