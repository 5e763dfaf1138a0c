/*
 * Applies a partial edit to a budget's own fields. The name changes only when the request carries
 * a non-blank value that differs from the current one. SetDescription is called every time with
 * the request's value, so an omitted description is passed through rather than skipped. The active
 * state is switched only when it differs from the request, so Activate and Deactivate never run
 * redundantly. A missing budget throws InvalidOperationException before any change.
 */
using MediatR;
using RenlaRa.Application.Budgets.DTOs;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Budgeting;

namespace RenlaRa.Application.Budgets.Commands.UpdateBudget;

public record UpdateBudgetCommand(UpdateBudgetRequest Request) : ICommand;

public class UpdateBudgetCommandHandler : IRequestHandler<UpdateBudgetCommand>
{
    private readonly IBudgetRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public UpdateBudgetCommandHandler(
        IBudgetRepository repository,
        IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(UpdateBudgetCommand command, CancellationToken cancellationToken)
    {
        var request = command.Request;

        // Only the budget is loaded here, without its categories, since none of the calls below
        // touch categories.
        var budget = await _repository.GetByIdAsync(
            new BudgetId(request.BudgetId), cancellationToken);

        if (budget == null)
            throw new InvalidOperationException($"Budget {request.BudgetId} not found.");

        // Update name if provided
        if (!string.IsNullOrWhiteSpace(request.Name) && budget.Name != request.Name)
            budget.Rename(request.Name);

        // Update description
        budget.SetDescription(request.Description);

        // Activate/Deactivate
        if (request.IsActive && !budget.IsActive)
            budget.Activate();
        else if (!request.IsActive && budget.IsActive)
            budget.Deactivate();

        await _repository.UpdateAsync(budget, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
