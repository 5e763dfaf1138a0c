/*
 * Resolves a parser for a bank fingerprint, preferring a usable local record and otherwise
 * fetching a shared script through the parser blob service. A local match is returned only when
 * IsUsable is true; a match that is not usable falls through to the download path. When the blob
 * service is not configured, or the download lacks existence, URL or script, the handler returns
 * null instead of throwing. A successful download is saved as a new local record and its ID is
 * returned.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.StatementExtractor.Services;
using RenlaRa.Domain.StatementExtractor;

namespace RenlaRa.Application.StatementExtractor.Commands.DownloadParser;

public record DownloadParserCommand(string BankFingerprint) : ICommand<Guid?>;

public class DownloadParserCommandHandler : IRequestHandler<DownloadParserCommand, Guid?>
{
    private readonly IStatementParserRepository _repository;
    private readonly IParserBlobService _blobService;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<DownloadParserCommandHandler> _logger;

    public DownloadParserCommandHandler(
        IStatementParserRepository repository,
        IParserBlobService blobService,
        IUnitOfWork unitOfWork,
        ILogger<DownloadParserCommandHandler> logger)
    {
        _repository = repository;
        _blobService = blobService;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<Guid?> Handle(DownloadParserCommand command, CancellationToken cancellationToken)
    {
        var existing = await _repository.GetByFingerprintAsync(command.BankFingerprint, cancellationToken);
        // When the existing record is not usable, a new record is added later without removing or
        // updating that one.
        if (existing != null && existing.IsUsable)
        {
            _logger.LogInformation("Parser already exists locally for fingerprint {Fingerprint}", command.BankFingerprint);
            return existing.Id.Value;
        }

        // Check Azure for a community parser
        var isConfigured = await _blobService.IsConfiguredAsync(cancellationToken);
        if (!isConfigured)
        {
            _logger.LogDebug("Azure blob service not configured, skipping download check");
            // Null tells the caller that no parser is available, which is the same result as a
            // download that found nothing.
            return null;
        }

        var azureResult = await _blobService.DownloadParserAsync(command.BankFingerprint, cancellationToken);
        // A result counts only when it exists with both its URL and the script it points to.
        if (!azureResult.Exists || azureResult.BlobUrl == null || azureResult.ScriptContent == null)
        {
            _logger.LogDebug("No community parser found for fingerprint {Fingerprint}", command.BankFingerprint);
            return null;
        }

        // Create a local parser record pointing to the Azure blob
        var parser = StatementParser.CreateFromDownload(
            bankName: azureResult.BankName ?? "Unknown Bank",
            bankFingerprint: command.BankFingerprint,
            accountType: azureResult.AccountType ?? "Unknown",
            scriptContent: azureResult.ScriptContent,
            confidence: azureResult.Confidence ?? 0,
            generatedBy: azureResult.GeneratedBy,
            azureBlobUrl: azureResult.BlobUrl);

        // Defaults were applied when the record was built. A blob with no metadata yields bank
        // name "Unknown Bank", account type "Unknown" and confidence 0, while GeneratedBy is
        // passed through as it came.
        await _repository.AddAsync(parser, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // The log uses the raw BankName from the download, which can be null even when the stored
        // record holds "Unknown Bank".
        _logger.LogInformation("Downloaded community parser for {BankName} ({Fingerprint})",
            azureResult.BankName, command.BankFingerprint);

        return parser.Id.Value;
    }
}
