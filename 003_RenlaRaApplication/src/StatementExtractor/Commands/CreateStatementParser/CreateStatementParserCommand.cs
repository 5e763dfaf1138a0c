/*
 * Handles a command that registers a statement parser for a bank fingerprint and returns the
 * parser's Guid. The handler first looks the fingerprint up in the repository. If a record exists,
 * it returns that record's ID and changes nothing, so repeating the command with the same
 * fingerprint yields the same ID. Otherwise it creates a domain parser, stages it with AddAsync
 * and commits it through the unit of work before logging and returning the new ID.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.StatementExtractor;

namespace RenlaRa.Application.StatementExtractor.Commands.CreateStatementParser;

public record CreateStatementParserCommand(
    string BankName,
    string BankFingerprint,
    string AccountType) : ICommand<Guid>;

public class CreateStatementParserCommandHandler : IRequestHandler<CreateStatementParserCommand, Guid>
{
    private readonly IStatementParserRepository _repository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<CreateStatementParserCommandHandler> _logger;

    public CreateStatementParserCommandHandler(
        IStatementParserRepository repository,
        IUnitOfWork unitOfWork,
        ILogger<CreateStatementParserCommandHandler> logger)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<Guid> Handle(CreateStatementParserCommand command, CancellationToken cancellationToken)
    {
        // The match is on fingerprint alone, and the bank name and account type of an existing
        // record are not compared. A second call with the same fingerprint but different names
        // still returns the first record untouched.
        var existing = await _repository.GetByFingerprintAsync(command.BankFingerprint, cancellationToken);
        if (existing != null)
        {
            _logger.LogInformation("Parser already exists for fingerprint {Fingerprint}, returning existing ID", command.BankFingerprint);
            return existing.Id.Value;
        }

        var parser = StatementParser.Create(
            command.BankName,
            command.BankFingerprint,
            command.AccountType);

        await _repository.AddAsync(parser, cancellationToken);
        // AddAsync only stages the parser and SaveChangesAsync commits it. If the commit throws,
        // the exception propagates and no ID is returned.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        _logger.LogInformation(
            "Created statement parser {ParserId} for {BankName} ({AccountType})",
            parser.Id.Value, command.BankName, command.AccountType);

        return parser.Id.Value;
    }
}
