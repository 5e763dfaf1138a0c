/*
 * Command record carrying a transaction id and a reconciliation id, dispatched through the
 * mediator.
 */
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Reconciliation.Commands.UnmarkTransactionCleared;

public record UnmarkTransactionClearedCommand(Guid TransactionId, Guid ReconciliationId) : ICommand;
