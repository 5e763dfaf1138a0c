/*
 * Deletes a budget by wrapping the raw Guid in a BudgetId, loading the budget, then passing it to
 * the repository and committing through the unit of work.
 */
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Budgeting;
using MediatR;

namespace RenlaRa.Application.Budgets.Commands.DeleteBudget;

/// <summary>
/// Handles <see cref="DeleteBudgetCommand"/> by removing the budget.
/// </summary>
public class DeleteBudgetCommandHandler : IRequestHandler<DeleteBudgetCommand>
{
    private readonly IBudgetRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public DeleteBudgetCommandHandler(
        IBudgetRepository repository,
        IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(
        DeleteBudgetCommand command, CancellationToken cancellationToken)
    {
        var id = new BudgetId(command.BudgetId);
        // This uses GetByIdAsync rather than the categories-included load used by the other budget
        // handlers; an unknown id throws InvalidOperationException before DeleteAsync runs.
        var budget = await _repository.GetByIdAsync(id, cancellationToken)
            ?? throw new InvalidOperationException(
                $"Budget {command.BudgetId} not found.");

        await _repository.DeleteAsync(budget, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
