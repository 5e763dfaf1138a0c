/*
 * Promotes an existing statement parser through its domain Promote method. The parser is loaded by
 * wrapping the raw Guid in a StatementParserId, and a missing parser raises NotFoundException. The
 * state change is then passed to UpdateAsync and committed with SaveChangesAsync before the log
 * entry.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.StatementExtractor;

namespace RenlaRa.Application.StatementExtractor.Commands.PromoteParser;

public record PromoteParserCommand(Guid ParserId) : ICommand;

public class PromoteParserCommandHandler : IRequestHandler<PromoteParserCommand>
{
    private readonly IStatementParserRepository _repository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<PromoteParserCommandHandler> _logger;

    public PromoteParserCommandHandler(
        IStatementParserRepository repository,
        IUnitOfWork unitOfWork,
        ILogger<PromoteParserCommandHandler> logger)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task Handle(PromoteParserCommand command, CancellationToken cancellationToken)
    {
        var id = new StatementParserId(command.ParserId);
        var parser = await _repository.GetByIdAsync(id, cancellationToken)
            ?? throw new NotFoundException(nameof(StatementParser), command.ParserId);

        // The handler checks no state of its own before this call. If Promote throws, UpdateAsync
        // and SaveChangesAsync are skipped and nothing is persisted.
        parser.Promote();
        await _repository.UpdateAsync(parser, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        _logger.LogInformation("Promoted parser {ParserId} to Production", command.ParserId);
    }
}
