/*
 * Carries the id of a completed reconciliation to reverse, as a command with no result.
 */
using MediatR;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Reconciliation.Commands.UndoReconciliation;

public record UndoReconciliationCommand(Guid ReconciliationId) : ICommand;
