/*
 * Asks to delete one reconciliation that has not been completed, identified by its Guid.
 */
using RenlaRa.Application.Common;
using RenlaRa.Domain.Reconciliation;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Reconciliation.Commands.DeleteReconciliation;

public record DeleteReconciliationCommand(Guid ReconciliationId) : ICommand;
