/*
 * Asks to finish one reconciliation, optionally replacing its notes when completing it.
 */
using RenlaRa.Application.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Reconciliation.Commands.CompleteReconciliation;

public record CompleteReconciliationCommand(
    Guid ReconciliationId,
    string? Notes = null
) : ICommand;
