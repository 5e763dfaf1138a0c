/*
 * Publishes a parser's active script to shared blob storage and records the resulting URL on the
 * parser. The handler loads the parser by ID, throwing NotFoundException when it is absent and
 * InvalidOperationException when it has no active script. It builds string metadata from the
 * parser, uploads the script and metadata under the bank fingerprint, then calls Publish with the
 * returned URL. Finally it commits the change through the unit of work.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.StatementExtractor.Services;
using RenlaRa.Domain.StatementExtractor;

namespace RenlaRa.Application.StatementExtractor.Commands.PublishParser;

public record PublishParserCommand(Guid ParserId) : ICommand;

public class PublishParserCommandHandler : IRequestHandler<PublishParserCommand>
{
    private readonly IStatementParserRepository _repository;
    private readonly IParserBlobService _blobService;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<PublishParserCommandHandler> _logger;

    public PublishParserCommandHandler(
        IStatementParserRepository repository,
        IParserBlobService blobService,
        IUnitOfWork unitOfWork,
        ILogger<PublishParserCommandHandler> logger)
    {
        _repository = repository;
        _blobService = blobService;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task Handle(PublishParserCommand command, CancellationToken cancellationToken)
    {
        var id = new StatementParserId(command.ParserId);
        var parser = await _repository.GetByIdAsync(id, cancellationToken)
            ?? throw new NotFoundException(nameof(StatementParser), command.ParserId);

        if (parser.ActiveScriptContent == null)
            throw new InvalidOperationException("Parser has no active script to publish.");

        // F2 rounds confidence to two decimals, so 0.876 is stored as 0.88. The timestamp uses the
        // round-trip "O" format taken from UTC time.
        var metadata = new Dictionary<string, string>
        {
            ["bank_name"] = parser.BankName,
            ["account_type"] = parser.AccountType,
            ["confidence"] = parser.Confidence.ToString("F2"),
            ["version"] = parser.ActiveVersionNumber.ToString(),
            ["published_at"] = DateTime.UtcNow.ToString("O")
        };

        var blobUrl = await _blobService.UploadParserAsync(
            parser.BankFingerprint,
            parser.ActiveScriptContent,
            metadata,
            cancellationToken);

        // The upload runs before the local save. If UploadParserAsync throws, the parser is left
        // unchanged. If the save fails afterwards, the blob already exists but its URL is not
        // recorded locally.
        parser.Publish(blobUrl);
        await _repository.UpdateAsync(parser, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        _logger.LogInformation("Published parser {ParserId} to Azure at {BlobUrl}", command.ParserId, blobUrl);
    }
}
