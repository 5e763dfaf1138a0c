/*
 * Answers through MediatR whether blob storage holds a parser for a fingerprint. The handler first
 * asks the blob service whether it is configured and stops with Exists false if not. Otherwise it
 * passes the service's result through unchanged. Any exception from that lookup is logged as a
 * warning and turned into the same Exists false result, so callers cannot tell "no parser" from
 * "storage unavailable".
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common;
using RenlaRa.Application.StatementExtractor.DTOs;
using RenlaRa.Application.StatementExtractor.Services;

namespace RenlaRa.Application.StatementExtractor.Queries.CheckAzureForParser;

public record CheckAzureForParserQuery(string Fingerprint) : IQuery<AzureParserCheckResult>;

public class CheckAzureForParserQueryHandler : IRequestHandler<CheckAzureForParserQuery, AzureParserCheckResult>
{
    private readonly IParserBlobService _blobService;
    private readonly ILogger<CheckAzureForParserQueryHandler> _logger;

    public CheckAzureForParserQueryHandler(
        IParserBlobService blobService,
        ILogger<CheckAzureForParserQueryHandler> logger)
    {
        _blobService = blobService;
        _logger = logger;
    }

    public async Task<AzureParserCheckResult> Handle(CheckAzureForParserQuery query, CancellationToken cancellationToken)
    {
        // This call sits outside the try block, so an exception thrown by the configuration check
        // reaches the caller instead of being converted.
        var isConfigured = await _blobService.IsConfiguredAsync(cancellationToken);
        if (!isConfigured)
        {
            _logger.LogDebug("Azure blob service not configured, returning empty result");
            return new AzureParserCheckResult { Exists = false };
        }

        try
        {
            return await _blobService.ParserExistsAsync(query.Fingerprint, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to check Azure for parser with fingerprint {Fingerprint}", query.Fingerprint);
            return new AzureParserCheckResult { Exists = false };
        }
    }
}
