/*
 * Lists budgets as DTOs, choosing one repository query from the request's filters and mapping each
 * result through the same two static helpers. Year is checked first, then ActiveOnly, and with
 * neither set every budget is loaded with its categories.
 */
using MediatR;
using RenlaRa.Application.Budgets.DTOs;
using RenlaRa.Domain.Budgeting;

namespace RenlaRa.Application.Budgets.Queries.GetBudgets;

public class GetBudgetsQueryHandler : IRequestHandler<GetBudgetsQuery, IReadOnlyList<BudgetDto>>
{
    private readonly IBudgetRepository _repository;

    public GetBudgetsQueryHandler(IBudgetRepository repository)
    {
        _repository = repository;
    }

    public async Task<IReadOnlyList<BudgetDto>> Handle(GetBudgetsQuery query, CancellationToken cancellationToken)
    {
        IReadOnlyList<Budget> budgets;

        // A year filter wins over ActiveOnly: Year = 2024 with ActiveOnly = true uses only the
        // year query, and ActiveOnly is not applied.
        if (query.Year.HasValue)
        {
            budgets = await _repository.GetByYearAsync(query.Year.Value, cancellationToken);
        }
        else if (query.ActiveOnly)
        {
            budgets = await _repository.GetActiveAsync(cancellationToken);
        }
        else
        {
            budgets = await _repository.GetAllWithCategoriesAsync(cancellationToken);
        }

        // ToList materializes the mapping once, so the returned list is not re-evaluated on each
        // enumeration.
        return budgets.Select(MapToDto).ToList();
    }

    /// <summary>
    /// Totals come from GetTotalAnnualBudget and each category's GetAnnualTotal at mapping time,
    /// matching the inline mapping in GetBudgetByIdQueryHandler.
    /// </summary>
    private static BudgetDto MapToDto(Budget budget) => new()
    {
        Id = budget.Id.Value,
        Name = budget.Name,
        Year = budget.Year,
        Description = budget.Description,
        IsActive = budget.IsActive,
        CurrencyCode = budget.CurrencyCode,
        CategoryCount = budget.CategoryCount,
        TotalAnnualBudget = budget.GetTotalAnnualBudget(),
        Categories = budget.Categories.Select(MapCategoryToDto).ToList(),
        CreatedAt = budget.CreatedAt,
        ModifiedAt = budget.ModifiedAt
    };

    /// <summary>
    /// Copies one budget line; the same field set appears in GetBudgetByIdQueryHandler, so the two
    /// must stay aligned.
    /// </summary>
    private static BudgetCategoryDto MapCategoryToDto(BudgetCategory category) => new()
    {
        Id = category.Id.Value,
        BudgetId = category.BudgetId.Value,
        CategoryId = category.CategoryId,
        CategoryName = category.CategoryName,
        Amount = category.Amount,
        CurrencyCode = category.CurrencyCode,
        AllowRollover = category.AllowRollover,
        RolloverAmount = category.RolloverAmount,
        AlertThreshold = category.AlertThreshold,
        AlertOnExceed = category.AlertOnExceed,
        HasVariableMonthlyAmounts = category.HasVariableMonthlyAmounts,
        MonthlyAmounts = category.MonthlyAmounts,
        AnnualTotal = category.GetAnnualTotal(),
        CreatedAt = category.CreatedAt,
        ModifiedAt = category.ModifiedAt
    };
}
