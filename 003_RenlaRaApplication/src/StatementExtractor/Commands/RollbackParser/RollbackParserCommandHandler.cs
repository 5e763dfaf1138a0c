/*
 * Rolls a parser back. The parser is loaded by id, its own Rollback method applies the change with
 * the given reason, and the updated parser is passed to the repository and committed through the
 * unit of work. A missing parser raises NotFoundException, so nothing is saved.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.StatementExtractor;

namespace RenlaRa.Application.StatementExtractor.Commands.RollbackParser;

public class RollbackParserCommandHandler : IRequestHandler<RollbackParserCommand>
{
    private readonly IStatementParserRepository _repository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<RollbackParserCommandHandler> _logger;

    public RollbackParserCommandHandler(
        IStatementParserRepository repository,
        IUnitOfWork unitOfWork,
        ILogger<RollbackParserCommandHandler> logger)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task Handle(RollbackParserCommand command, CancellationToken cancellationToken)
    {
        var parserId = new StatementParserId(command.ParserId);
        var parser = await _repository.GetByIdAsync(parserId, cancellationToken)
            ?? throw new NotFoundException(nameof(StatementParser), command.ParserId);

        parser.Rollback(command.Reason);

        await _repository.UpdateAsync(parser, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // This is logged at warning level, and only after SaveChangesAsync returns; a failing save
        // throws first and leaves no entry.
        _logger.LogWarning("Rolled back parser {ParserId}: {Reason}", command.ParserId, command.Reason);
    }
}
