/*
 * Returns one budget with its category lines as a DTO, or null when the id is unknown. The
 * repository call loads categories together with the budget. The handler then copies every field
 * across and computes the annual totals from the domain objects at mapping time rather than
 * reading stored values.
 */
using MediatR;
using RenlaRa.Application.Budgets.DTOs;
using RenlaRa.Domain.Budgeting;

namespace RenlaRa.Application.Budgets.Queries.GetBudgetById;

public class GetBudgetByIdQueryHandler : IRequestHandler<GetBudgetByIdQuery, BudgetDto?>
{
    private readonly IBudgetRepository _repository;

    public GetBudgetByIdQueryHandler(IBudgetRepository repository)
    {
        _repository = repository;
    }

    public async Task<BudgetDto?> Handle(GetBudgetByIdQuery query, CancellationToken cancellationToken)
    {
        // The with-categories load matters because the mapping below enumerates budget.Categories.
        var budget = await _repository.GetByIdWithCategoriesAsync(
            new BudgetId(query.BudgetId), cancellationToken);

        if (budget is null)
        {
            // A missing budget is reported as null rather than as an exception, so callers must
            // handle a null result.
            return null;
        }

        // This mapping repeats GetBudgetsQueryHandler.MapToDto and MapCategoryToDto field for
        // field, so any DTO change must be made in both places.
        return new BudgetDto
        {
            Id = budget.Id.Value,
            Name = budget.Name,
            Year = budget.Year,
            Description = budget.Description,
            IsActive = budget.IsActive,
            CurrencyCode = budget.CurrencyCode,
            CategoryCount = budget.CategoryCount,
            TotalAnnualBudget = budget.GetTotalAnnualBudget(),
            Categories = budget.Categories.Select(c => new BudgetCategoryDto
            {
                Id = c.Id.Value,
                BudgetId = c.BudgetId.Value,
                CategoryId = c.CategoryId,
                CategoryName = c.CategoryName,
                Amount = c.Amount,
                CurrencyCode = c.CurrencyCode,
                AllowRollover = c.AllowRollover,
                RolloverAmount = c.RolloverAmount,
                AlertThreshold = c.AlertThreshold,
                AlertOnExceed = c.AlertOnExceed,
                HasVariableMonthlyAmounts = c.HasVariableMonthlyAmounts,
                MonthlyAmounts = c.MonthlyAmounts,
                AnnualTotal = c.GetAnnualTotal(),
                CreatedAt = c.CreatedAt,
                ModifiedAt = c.ModifiedAt
            }).ToList(),
            CreatedAt = budget.CreatedAt,
            ModifiedAt = budget.ModifiedAt
        };
    }
}
