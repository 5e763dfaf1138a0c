/*
 * Asks for a new reconciliation of an account from a statement date and balances; the handler
 * returns the new reconciliation's id.
 */
using MediatR;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Reconciliation.Commands.StartReconciliation;

public record StartReconciliationCommand(
    Guid AccountId,
    DateOnly StatementDate,
    decimal StatementBalance,
    decimal OpeningBalance) : ICommand<Guid>;
