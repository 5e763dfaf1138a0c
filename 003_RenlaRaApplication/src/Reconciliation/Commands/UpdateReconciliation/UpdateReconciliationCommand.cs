/*
 * Loads a reconciliation by id, rebuilds its statement and opening balances as Money in the
 * reconciliation's existing currency, applies them together with the new statement date through
 * UpdateBalances, and then commits through the unit of work. The command carries only plain
 * decimals, so it cannot change the currency. An unknown id raises InvalidOperationException
 * before anything is modified or saved.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Reconciliation;

namespace RenlaRa.Application.Reconciliation.Commands.UpdateReconciliation;

/// <summary>
/// Command to update a reconciliation (statement date and balance).
/// </summary>
public record UpdateReconciliationCommand(
    Guid ReconciliationId,
    DateOnly StatementDate,
    decimal StatementBalance,
    decimal OpeningBalance) : IRequest;

/// <summary>
/// Handler for UpdateReconciliationCommand.
/// </summary>
public class UpdateReconciliationCommandHandler : IRequestHandler<UpdateReconciliationCommand>
{
    private readonly Domain.Reconciliation.IReconciliationRepository _reconciliationRepository;
    private readonly IUnitOfWork _unitOfWork;

    public UpdateReconciliationCommandHandler(
        Domain.Reconciliation.IReconciliationRepository reconciliationRepository,
        IUnitOfWork unitOfWork)
    {
        _reconciliationRepository = reconciliationRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(UpdateReconciliationCommand command, CancellationToken cancellationToken)
    {
        var id = Domain.Reconciliation.ReconciliationId.From(command.ReconciliationId);

        var reconciliation = await _reconciliationRepository.GetByIdAsync(id, cancellationToken);
        // A missing reconciliation stops the handler here, so SaveChangesAsync is never reached
        // for an unknown id.
        if (reconciliation == null)
        {
            throw new InvalidOperationException($"Reconciliation {command.ReconciliationId} not found.");
        }

        // Get currency from existing reconciliation
        var currencyCode = reconciliation.StatementBalance.Currency.Code;

        // Create Money objects from decimal values
        var statementBalance = Money.FromCode(command.StatementBalance, currencyCode);
        // Both amounts take the currency code read from the stored statement balance, which keeps
        // the two balances in one currency.
        var openingBalance = Money.FromCode(command.OpeningBalance, currencyCode);

        reconciliation.UpdateBalances(statementBalance, openingBalance, command.StatementDate);
        // Persistence happens only through the unit of work, after the domain method has applied
        // all three values.
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
