/*
 * Wraps an add-category request; handling it yields the new category's Guid.
 */
using RenlaRa.Application.Budgets.DTOs;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Budgets.Commands.AddBudgetCategory;

public record AddBudgetCategoryCommand(AddBudgetCategoryRequest Request) : ICommand<Guid>;
