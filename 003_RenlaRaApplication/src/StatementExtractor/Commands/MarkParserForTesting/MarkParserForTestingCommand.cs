/*
 * Moves an existing statement parser into testing through its domain MarkForTesting method. The
 * handler wraps the raw Guid in a StatementParserId and throws NotFoundException when the
 * repository returns null. After the state change it calls UpdateAsync and then SaveChangesAsync,
 * so the change is committed before the log entry is written. If MarkForTesting throws, neither
 * repository call runs and nothing is saved.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.StatementExtractor;

namespace RenlaRa.Application.StatementExtractor.Commands.MarkParserForTesting;

public record MarkParserForTestingCommand(Guid ParserId) : ICommand;

public class MarkParserForTestingCommandHandler : IRequestHandler<MarkParserForTestingCommand>
{
    private readonly IStatementParserRepository _repository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<MarkParserForTestingCommandHandler> _logger;

    public MarkParserForTestingCommandHandler(
        IStatementParserRepository repository,
        IUnitOfWork unitOfWork,
        ILogger<MarkParserForTestingCommandHandler> logger)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task Handle(MarkParserForTestingCommand command, CancellationToken cancellationToken)
    {
        var id = new StatementParserId(command.ParserId);
        var parser = await _repository.GetByIdAsync(id, cancellationToken)
            ?? throw new NotFoundException(nameof(StatementParser), command.ParserId);

        parser.MarkForTesting();
        await _repository.UpdateAsync(parser, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        _logger.LogInformation("Marked parser {ParserId} for testing", command.ParserId);
    }
}
