/*
 * The category object returned by AddCategory is changed in place before the budget is saved, so
 * every optional setting lands in the same commit as the new category; the caller gets the
 * category's id, not the budget's.
 */
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Budgeting;
using MediatR;

namespace RenlaRa.Application.Budgets.Commands.AddBudgetCategory;

/// <summary>
/// Handles <see cref="AddBudgetCategoryCommand"/> by loading the budget, adding
/// the category, applying optional rollover/threshold/monthly settings, and
/// persisting via the repository.
/// </summary>
public class AddBudgetCategoryCommandHandler
    : IRequestHandler<AddBudgetCategoryCommand, Guid>
{
    private readonly IBudgetRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public AddBudgetCategoryCommandHandler(
        IBudgetRepository repository,
        IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Guid> Handle(
        AddBudgetCategoryCommand command, CancellationToken cancellationToken)
    {
        var request = command.Request;

        // A missing budget throws InvalidOperationException before any change is made.
        var budget = await _repository.GetByIdWithCategoriesAsync(
            new BudgetId(request.BudgetId), cancellationToken)
            ?? throw new InvalidOperationException(
                $"Budget {request.BudgetId} not found.");

        var bc = budget.AddCategory(
            request.CategoryId, request.CategoryName, request.Amount);

        if (request.AllowRollover)
            bc.EnableRollover();

        if (request.AlertThresholdPercent.HasValue)
            bc.SetAlertThreshold((decimal)request.AlertThresholdPercent.Value / 100m);

        // Unlike the other settings, AlertOnExceed is set on every request, including when it is
        // false.
        bc.SetAlertOnExceed(request.AlertOnExceed);

        // The property pattern skips both a null and an empty MonthlyAmounts.
        if (request.MonthlyAmounts is { Count: > 0 })
            bc.SetMonthlyAmounts(request.MonthlyAmounts);

        await _repository.UpdateAsync(budget, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return bc.Id.Value;
    }
}
