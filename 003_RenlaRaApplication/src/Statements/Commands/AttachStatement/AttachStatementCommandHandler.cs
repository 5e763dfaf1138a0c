/*
 * Links a stored statement to a reconciliation after checking that both exist and belong to the
 * same account. The handler wraps the raw GUIDs in domain identifiers and loads each aggregate
 * through its repository. It then calls AttachStatement on the reconciliation and saves through
 * the unit of work.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Reconciliation;
using RenlaRa.Domain.Statements;

namespace RenlaRa.Application.Statements.Commands.AttachStatement;

public class AttachStatementCommandHandler : IRequestHandler<AttachStatementCommand>
{
    private readonly IReconciliationRepository _reconciliationRepository;
    private readonly IStatementRepository _statementRepository;
    private readonly IUnitOfWork _unitOfWork;

    public AttachStatementCommandHandler(
        IReconciliationRepository reconciliationRepository,
        IStatementRepository statementRepository,
        IUnitOfWork unitOfWork)
    {
        _reconciliationRepository = reconciliationRepository;
        _statementRepository = statementRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(AttachStatementCommand command, CancellationToken cancellationToken)
    {
        var reconciliationId = ReconciliationId.From(command.ReconciliationId);
        var reconciliation = await _reconciliationRepository.GetByIdAsync(reconciliationId, cancellationToken);
        // The reconciliation is checked before the statement is loaded, so a request with both ids
        // unknown reports the reconciliation.
        if (reconciliation == null)
        {
            throw new InvalidOperationException($"Reconciliation {command.ReconciliationId} not found.");
        }

        var statementId = StatementId.From(command.StatementId);
        var statement = await _statementRepository.GetByIdAsync(statementId, cancellationToken);
        if (statement == null)
        {
            throw new InvalidOperationException($"Statement {command.StatementId} not found.");
        }

        // Guards against cross-account links; any failed check throws before the reconciliation is
        // changed, so nothing is saved.
        if (statement.AccountId != reconciliation.AccountId)
        {
            throw new InvalidOperationException("Statement account does not match reconciliation account.");
        }

        reconciliation.AttachStatement(statementId);
        // SaveChangesAsync is awaited last, after the updated reconciliation is handed to the
        // repository.
        await _reconciliationRepository.UpdateAsync(reconciliation, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
