/*
 * Replaces a parser's script. After the parser is loaded by id, the script, confidence and
 * GeneratedBy value are handed to UpdateScript on the domain object. The updated parser is then
 * passed to the repository and committed through the unit of work. An unknown id fails with
 * NotFoundException before any change is made.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.StatementExtractor;

namespace RenlaRa.Application.StatementExtractor.Commands.UpdateParserScript;

public class UpdateParserScriptCommandHandler : IRequestHandler<UpdateParserScriptCommand>
{
    private readonly IStatementParserRepository _repository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<UpdateParserScriptCommandHandler> _logger;

    public UpdateParserScriptCommandHandler(
        IStatementParserRepository repository,
        IUnitOfWork unitOfWork,
        ILogger<UpdateParserScriptCommandHandler> logger)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task Handle(UpdateParserScriptCommand command, CancellationToken cancellationToken)
    {
        var parserId = new StatementParserId(command.ParserId);
        var parser = await _repository.GetByIdAsync(parserId, cancellationToken)
            ?? throw new NotFoundException(nameof(StatementParser), command.ParserId);

        parser.UpdateScript(
            command.ScriptContent,
            command.Confidence,
            command.GeneratedBy);

        await _repository.UpdateAsync(parser, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // The version number is read from the parser after UpdateScript ran, while the confidence
        // is taken straight from the command rather than from the entity.
        _logger.LogInformation(
            "Updated parser {ParserId} to version {Version} with confidence {Confidence}",
            command.ParserId,
            parser.ActiveVersionNumber,
            command.Confidence);
    }
}
