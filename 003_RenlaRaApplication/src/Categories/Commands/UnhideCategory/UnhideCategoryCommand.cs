/*
 * Loads a category by id, makes it visible with Show and commits the change. A missing id raises
 * NotFoundException.
 */
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;
using RenlaRa.Application.Common;
using MediatR;
using RenlaRa.Domain.Common;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Exceptions;

namespace RenlaRa.Application.Categories.Commands.UnhideCategory;

public record UnhideCategoryCommand(Guid Id) : ICommand<Unit>;

public class UnhideCategoryCommandHandler : IRequestHandler<UnhideCategoryCommand, Unit>
{
    private readonly ICategoryRepository _categoryRepository;
    private readonly IUnitOfWork _unitOfWork;

    public UnhideCategoryCommandHandler(
        ICategoryRepository categoryRepository,
        IUnitOfWork unitOfWork)
    {
        _categoryRepository = categoryRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Unit> Handle(UnhideCategoryCommand command, CancellationToken cancellationToken)
    {
        var categoryId = new CategoryId(command.Id);
        var category = await _categoryRepository.GetByIdAsync(categoryId, cancellationToken);

        if (category == null)
        {
            throw new NotFoundException("Category", command.Id);
        }

        // No IsSystem check comes first, so system categories can be unhidden too.
        // SaveChangesAsync is reached whatever the current visibility is.
        category.Show();

        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return Unit.Value;
    }
}
