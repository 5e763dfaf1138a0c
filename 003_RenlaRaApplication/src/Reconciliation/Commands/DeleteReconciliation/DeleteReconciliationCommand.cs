/*
 * Carries the id of a reconciliation to delete, as a command with no result.
 */
using MediatR;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Reconciliation.Commands.DeleteReconciliation;

public record DeleteReconciliationCommand(Guid ReconciliationId) : ICommand;
