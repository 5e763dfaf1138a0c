/*
 * Hides a category by ID: it loads the category, throws NotFoundException when none is found,
 * calls Hide on it and saves through the unit of work.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Categories.Commands.HideCategory;

public record HideCategoryCommand(Guid Id) : ICommand<Unit>;

public class HideCategoryCommandHandler : IRequestHandler<HideCategoryCommand, Unit>
{
    private readonly ICategoryRepository _categoryRepository;
    private readonly IUnitOfWork _unitOfWork;

    public HideCategoryCommandHandler(
        ICategoryRepository categoryRepository,
        IUnitOfWork unitOfWork)
    {
        _categoryRepository = categoryRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Unit> Handle(HideCategoryCommand command, CancellationToken cancellationToken)
    {
        var categoryId = new CategoryId(command.Id);
        var category = await _categoryRepository.GetByIdAsync(categoryId, cancellationToken);

        if (category == null)
        {
            throw new NotFoundException("Category", command.Id);
        }

        // Only this category is changed by this handler; its children and transactions are not
        // loaded or touched.
        category.Hide();
        // No repository update call is made; the save relies on the category loaded above.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return Unit.Value;
    }
}
