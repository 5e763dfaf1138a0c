/*
 * Replaces the settings of one category inside a budget. The budget is loaded with its categories,
 * the category is looked up by id, and its amount, rollover flag, alert threshold, alert-on-exceed
 * flag and monthly amounts are overwritten from the request. The threshold arrives as a whole
 * percentage and is divided by 100, so 80 is stored as 0.80; a null threshold clears it. Rollover
 * is toggled only when the requested value differs. The whole budget is then updated and saved, so
 * the category change is persisted through its parent.
 */
using MediatR;
using RenlaRa.Application.Budgets.DTOs;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Budgeting;

namespace RenlaRa.Application.Budgets.Commands.UpdateBudgetCategory;

public record UpdateBudgetCategoryCommand(UpdateBudgetCategoryRequest Request) : ICommand;

public class UpdateBudgetCategoryCommandHandler : IRequestHandler<UpdateBudgetCategoryCommand>
{
    private readonly IBudgetRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public UpdateBudgetCategoryCommandHandler(
        IBudgetRepository repository,
        IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(UpdateBudgetCategoryCommand command, CancellationToken cancellationToken)
    {
        var request = command.Request;

        var budget = await _repository.GetByIdWithCategoriesAsync(
            new BudgetId(request.BudgetId), cancellationToken);

        if (budget == null)
            throw new InvalidOperationException($"Budget {request.BudgetId} not found.");

        // Get existing category to update
        var existingCategory = budget.GetCategory(request.CategoryId);
        // A null result covers both an unknown id and a category that belongs to a different
        // budget, since the lookup searches only this budget's categories.
        if (existingCategory == null)
            throw new InvalidOperationException(
                $"Category {request.CategoryId} not found in budget {request.BudgetId}.");

        // Update amount
        existingCategory.SetAmount(request.Amount);

        // Update rollover flag
        if (request.AllowRollover && !existingCategory.AllowRollover)
            existingCategory.EnableRollover();
        else if (!request.AllowRollover && existingCategory.AllowRollover)
            existingCategory.DisableRollover(false);

        // Update alert settings
        if (request.AlertThresholdPercent.HasValue)
            existingCategory.SetAlertThreshold(request.AlertThresholdPercent.Value / 100m);
        else
            existingCategory.SetAlertThreshold(null);

        existingCategory.SetAlertOnExceed(request.AlertOnExceed);

        // Monthly amounts are set on every call, so whatever the request holds replaces what was
        // stored.
        existingCategory.SetMonthlyAmounts(request.MonthlyAmounts);

        await _repository.UpdateAsync(budget, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
