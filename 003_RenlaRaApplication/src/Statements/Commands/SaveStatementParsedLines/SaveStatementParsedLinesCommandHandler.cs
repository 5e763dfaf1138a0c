/*
 * Stores parsed lines on an existing statement. It loads the statement and converts each line DTO
 * into a StatementLine tied to that statement id. It then builds an optional beginning balance and
 * hands both to SetParsedLines before updating and saving.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Statements;

namespace RenlaRa.Application.Statements.Commands.SaveStatementParsedLines;

public class SaveStatementParsedLinesCommandHandler : IRequestHandler<SaveStatementParsedLinesCommand>
{
    private readonly IStatementRepository _statementRepository;
    private readonly IUnitOfWork _unitOfWork;

    public SaveStatementParsedLinesCommandHandler(
        IStatementRepository statementRepository,
        IUnitOfWork unitOfWork)
    {
        _statementRepository = statementRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(SaveStatementParsedLinesCommand command, CancellationToken cancellationToken)
    {
        var statementId = StatementId.From(command.StatementId);
        var statement = await _statementRepository.GetByIdAsync(statementId, cancellationToken);
        if (statement == null)
        {
            throw new InvalidOperationException($"Statement {command.StatementId} not found.");
        }

        // Lines are built in input order, and an empty list yields an empty list. An exception
        // from StatementLine.Create stops the handler before anything is saved.
        var domainLines = command.Lines
            .Select(l => StatementLine.Create(statementId, l.LineNumber, l.Date, l.Description, l.Amount, l.TransactionType, l.RawLine, l.IsInstallment))
            .ToList();

        Money? beginningBalance = null;
        if (command.BeginningBalance.HasValue)
        {
            // The bare amount takes the currency code of the statement's ending balance; for
            // example, 100.00 becomes 100.00 in that currency.
            beginningBalance = Money.FromCode(command.BeginningBalance.Value, statement.EndingBalance.Currency.Code);
        }

        statement.SetParsedLines(domainLines, beginningBalance);
        await _statementRepository.UpdateAsync(statement, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
