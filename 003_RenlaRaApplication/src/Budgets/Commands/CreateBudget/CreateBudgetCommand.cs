/*
 * Wraps a create-budget request; handling it yields the new budget's Guid.
 */
using RenlaRa.Application.Budgets.DTOs;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Budgets.Commands.CreateBudget;

public record CreateBudgetCommand(CreateBudgetRequest Request) : ICommand<Guid>;
