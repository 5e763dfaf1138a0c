/*
 * Overwrites one category's rollover balance: the budget is loaded with its categories, the domain
 * method reports whether the category was found, and the budget is updated and committed only
 * after that change succeeds.
 */
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Budgeting;
using MediatR;

namespace RenlaRa.Application.Budgets.Commands.AdjustRollover;

/// <summary>
/// Handles <see cref="AdjustRolloverCommand"/> by replacing a category's
/// accumulated rollover with a corrected value.
/// </summary>
public class AdjustRolloverCommandHandler : IRequestHandler<AdjustRolloverCommand>
{
    private readonly IBudgetRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public AdjustRolloverCommandHandler(
        IBudgetRepository repository,
        IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(
        AdjustRolloverCommand command, CancellationToken cancellationToken)
    {
        var request = command.Request;

        // An unknown budget id throws before any domain call.
        var budget = await _repository.GetByIdWithCategoriesAsync(
            new BudgetId(request.BudgetId), cancellationToken)
            ?? throw new InvalidOperationException(
                $"Budget {request.BudgetId} not found.");

        var updated = budget.AdjustCategoryRollover(
            request.CategoryId, request.NewRolloverAmount);
        // AdjustCategoryRollover reports an unknown category by returning false; the handler turns
        // that into InvalidOperationException, so nothing is saved.
        if (!updated)
            throw new InvalidOperationException(
                $"Category {request.CategoryId} not found in budget {request.BudgetId}.");

        await _repository.UpdateAsync(budget, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
