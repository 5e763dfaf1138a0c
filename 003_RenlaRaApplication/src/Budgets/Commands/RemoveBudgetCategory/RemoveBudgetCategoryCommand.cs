/*
 * Removes one category from an existing budget. The handler loads the budget with its categories,
 * asks the domain object to drop the category, then marks the budget updated in the repository and
 * commits through the unit of work. A missing budget or an unknown category id each throws
 * InvalidOperationException before anything is saved.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Budgeting;

namespace RenlaRa.Application.Budgets.Commands.RemoveBudgetCategory;

public record RemoveBudgetCategoryCommand(Guid BudgetId, Guid CategoryId) : ICommand;

public class RemoveBudgetCategoryCommandHandler : IRequestHandler<RemoveBudgetCategoryCommand>
{
    private readonly IBudgetRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public RemoveBudgetCategoryCommandHandler(
        IBudgetRepository repository,
        IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(RemoveBudgetCategoryCommand command, CancellationToken cancellationToken)
    {
        var budget = await _repository.GetByIdWithCategoriesAsync(
            new BudgetId(command.BudgetId), cancellationToken);

        if (budget == null)
            throw new InvalidOperationException($"Budget {command.BudgetId} not found.");

        // RemoveCategory reports through its bool whether a category with that id existed; false
        // leads to the throw below.
        var removed = budget.RemoveCategory(command.CategoryId);

        if (!removed)
            throw new InvalidOperationException(
                $"Category {command.CategoryId} not found in budget {command.BudgetId}.");

        await _repository.UpdateAsync(budget, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
