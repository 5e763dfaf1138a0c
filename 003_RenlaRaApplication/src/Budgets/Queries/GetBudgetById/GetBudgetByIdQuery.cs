/*
 * Defines the request for a single budget looked up by its identifier.
 */
using RenlaRa.Application.Budgets.DTOs;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Budgets.Queries.GetBudgetById;

public record GetBudgetByIdQuery(Guid BudgetId) : IQuery<BudgetDto?>;
