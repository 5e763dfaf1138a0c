using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Budgeting;
using MediatR;

namespace RenlaRa.Application.Budgets.Commands.CreateBudget;

/// <summary>
/// Handles <see cref="CreateBudgetCommand"/> by constructing a new budget.
/// When <c>CopyFromBudgetId</c> is set, the new budget is initialized from
/// the source budget's categories via <see cref="Budget.CopyToYear"/>.
/// </summary>
public class CreateBudgetCommandHandler : IRequestHandler<CreateBudgetCommand, Guid>
{
    private readonly IBudgetRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public CreateBudgetCommandHandler(
        IBudgetRepository repository,
        IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Guid> Handle(
        CreateBudgetCommand command, CancellationToken cancellationToken)
    {
        var request = command.Request;

        // The duplicate check uses the requested name even when copying; a blank name on the copy
        // path is checked again below against the name the copy produces.
        if (await _repository.ExistsByNameAndYearAsync(
            request.Name, request.Year, cancellationToken))
            throw new InvalidOperationException(
                $"A budget named '{request.Name}' already exists for year {request.Year}.");

        Budget budget;
        if (request.CopyFromBudgetId is Guid sourceId)
        {
            var source = await _repository.GetByIdWithCategoriesAsync(
                new BudgetId(sourceId), cancellationToken)
                ?? throw new InvalidOperationException(
                    $"Source budget {sourceId} not found.");

            // The copy takes the source's currency; CurrencyCode in the request is ignored on this
            // path.
            budget = source.CopyToYear(request.Year, request.CopyRollover);
            // A blank name keeps whatever name CopyToYear produced.
            if (!string.IsNullOrWhiteSpace(request.Name))
                budget.Rename(request.Name);
            else if (await _repository.ExistsByNameAndYearAsync(
                budget.Name, request.Year, cancellationToken))
                throw new InvalidOperationException(
                    $"A budget named '{budget.Name}' already exists for year {request.Year}.");
        }
        else
        {
            budget = Budget.Create(request.Name, request.Year, request.CurrencyCode);
        }

        // Runs for both paths, so a non-blank description overrides one carried over by the copy.
        if (!string.IsNullOrWhiteSpace(request.Description))
            budget.SetDescription(request.Description);

        // The id is read after saving, once the budget has been added and persisted.
        await _repository.AddAsync(budget, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return budget.Id.Value;
    }
}
