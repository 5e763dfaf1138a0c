/*
 * Requests deletion of the budget with the given Guid; returns nothing.
 */
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Budgets.Commands.DeleteBudget;

public record DeleteBudgetCommand(Guid BudgetId) : ICommand;
