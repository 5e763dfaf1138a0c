/*
 * Tries a bank-specific parsing script before any general extraction. It asks the PDF extraction
 * service for a fingerprint of the statement, loads the production parser stored for that
 * fingerprint, and runs the parser's active script through the same service. Each step that cannot
 * go on returns null: a missing dependency, disabled extraction, an unavailable service, no
 * fingerprint, no parser or script, or an unusable result. Any exception is logged as a warning
 * and also becomes null. When the script actually runs, its outcome is recorded on the parser
 * through RecordUsage.
 */
using Microsoft.Extensions.Logging;

using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.AI.Models;
using RenlaRa.Application.Import.DTOs;
using RenlaRa.Domain.StatementExtractor;
using RenlaRa.Infrastructure.AI.PdfExtraction;

namespace RenlaRa.Infrastructure.AI.StatementParsing.Strategies;

internal sealed class FingerprintParserStrategy : IStatementExtractionStrategy
{
    private readonly IPdfExtractionClient? _pdfExtractionClient;
    private readonly IStatementParserRepository? _statementParserRepository;
    private readonly ILogger<FingerprintParserStrategy> _logger;

    public FingerprintParserStrategy(
        ILogger<FingerprintParserStrategy> logger,
        IPdfExtractionClient? pdfExtractionClient = null,
        IStatementParserRepository? statementParserRepository = null)
    {
        _logger = logger;
        _pdfExtractionClient = pdfExtractionClient;
        _statementParserRepository = statementParserRepository;
    }

    public string Name => "Fingerprint Parser";
    public int Priority => 10;

    public async Task<BankStatementParseResult?> TryExtractAsync(StatementExtractionContext context, CancellationToken ct = default)
    {
        // Both collaborators are optional constructor arguments, so they may be null. This check
        // returns before any service call when either is absent or the context has PDF extraction
        // switched off.
        if (_pdfExtractionClient == null || !context.PdfExtractionEnabled || _statementParserRepository == null)
            return null;

        try
        {
            // The service is probed first, so the PDF bytes are only sent when it reports it is
            // available.
            if (!await _pdfExtractionClient.IsServiceAvailableAsync(ct))
                return null;

            var fingerprint = await _pdfExtractionClient.GetBankFingerprintAsync(context.PdfBytes, ct);
            // An empty fingerprint string counts the same as no fingerprint, because there is no
            // key to look a parser up by.
            if (fingerprint == null || string.IsNullOrEmpty(fingerprint.Fingerprint))
                return null;

            _logger.LogInformation("Bank fingerprint detected: {Fingerprint} ({BankName} - {AccountType})",
                fingerprint.Fingerprint, fingerprint.BankName, fingerprint.AccountType);

            var parser = await _statementParserRepository.GetProductionParserForFingerprintAsync(
                fingerprint.Fingerprint, ct);

            // A parser with no active script cannot run. This path returns without calling
            // RecordUsage, so a missing script is not counted as a failed run.
            if (parser is null || string.IsNullOrEmpty(parser.ActiveScriptContent))
                return null;

            _logger.LogInformation("Found production parser for fingerprint {Fingerprint}: v{Version} (confidence={Confidence:F2})",
                fingerprint.Fingerprint, parser.ActiveVersionNumber, parser.Confidence);

            var extractorResult = await _pdfExtractionClient.ExtractWithCustomScriptAsync(
                context.PdfBytes, parser.ActiveScriptContent, ct);

            // A null result and a result rejected by IsUsableResult both fall through to the
            // failure branch below.
            if (extractorResult is not null && StatementParsingUtilities.IsUsableResult(extractorResult))
            {
                var fastResult = extractorResult.ToBankStatementParseResult(_logger);
                // Success is recorded only after conversion has finished. If
                // ToBankStatementParseResult throws, no usage is recorded and the catch returns
                // null.
                parser.RecordUsage(success: true);

                _logger.LogInformation("Statement Extractor parser succeeded: {Count} transactions for {BankName}",
                    fastResult.Transactions.Count, fingerprint.BankName);

                return fastResult;
            }

            // A failure is recorded only when the script ran and gave no usable result. Exceptions
            // skip this line.
            parser.RecordUsage(success: false);
            _logger.LogWarning("Statement Extractor parser failed for {Fingerprint}, falling through to standard pipeline",
                fingerprint.Fingerprint);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Statement Extractor fingerprint check failed, falling through to standard pipeline");
        }

        return null;
    }
}
