/*
 * Handles a usage report for a parser. It wraps the Guid in a StatementParserId, loads the parser,
 * lets the domain object update its own counts through RecordUsage, then passes it to the
 * repository and commits through the unit of work. An unknown id stops the handler with a
 * NotFoundException before anything is written.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.StatementExtractor;

namespace RenlaRa.Application.StatementExtractor.Commands.RecordParserUsage;

public class RecordParserUsageCommandHandler : IRequestHandler<RecordParserUsageCommand>
{
    private readonly IStatementParserRepository _repository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<RecordParserUsageCommandHandler> _logger;

    public RecordParserUsageCommandHandler(
        IStatementParserRepository repository,
        IUnitOfWork unitOfWork,
        ILogger<RecordParserUsageCommandHandler> logger)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task Handle(RecordParserUsageCommand command, CancellationToken cancellationToken)
    {
        var parserId = new StatementParserId(command.ParserId);
        var parser = await _repository.GetByIdAsync(parserId, cancellationToken)
            ?? throw new NotFoundException(nameof(StatementParser), command.ParserId);

        parser.RecordUsage(command.Success);

        await _repository.UpdateAsync(parser, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // The counts are read from the entity after RecordUsage ran, so the log shows the totals
        // that were just saved.
        _logger.LogDebug(
            "Recorded {Result} usage for parser {ParserId} (total: {Usage}, success: {Success})",
            command.Success ? "successful" : "failed",
            command.ParserId,
            parser.UsageCount,
            parser.SuccessCount);
    }
}
