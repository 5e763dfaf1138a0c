/*
 * Applies a partial update to a category: any request field left null changes nothing, and each
 * supplied field goes to its own domain setter. One SaveChangesAsync commits the lot. System
 * categories reject only a name change, so every other field can still be set on them.
 */
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;
using RenlaRa.Application.Common;
using MediatR;
using RenlaRa.Domain.Common;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Exceptions;

namespace RenlaRa.Application.Categories.Commands.UpdateCategory;

public class UpdateCategoryCommandHandler : IRequestHandler<UpdateCategoryCommand, Unit>
{
    private readonly ICategoryRepository _categoryRepository;
    private readonly IUnitOfWork _unitOfWork;

    public UpdateCategoryCommandHandler(
        ICategoryRepository categoryRepository,
        IUnitOfWork unitOfWork)
    {
        _categoryRepository = categoryRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Unit> Handle(UpdateCategoryCommand command, CancellationToken cancellationToken)
    {
        var categoryId = new CategoryId(command.Id);
        var category = await _categoryRepository.GetByIdAsync(categoryId, cancellationToken);

        if (category == null)
        {
            throw new NotFoundException("Category", command.Id);
        }

        var request = command.Request;

        // Checked before any setter runs, so a rejected rename leaves icon, type and all other
        // fields unchanged as well.
        if (category.IsSystem && request.Name != null)
        {
            throw new ConflictException("Cannot rename a system category.");
        }

        if (request.Name != null)
        {
            category.Rename(request.Name);
        }

        if (request.Icon != null || request.Color != null)
        {
            // Supplying only one of the pair keeps the other. An Icon with a null Color passes the
            // category's current Color.
            category.SetAppearance(request.Icon ?? category.Icon, request.Color ?? category.Color);
        }

        if (request.Type.HasValue)
        {
            category.SetType(request.Type.Value);
        }

        if (request.UsageType.HasValue)
        {
            category.SetUsageType(request.UsageType.Value);
        }

        if (request.DisplayOrder.HasValue)
        {
            category.SetDisplayOrder(request.DisplayOrder.Value);
        }

        if (request.IsHidden.HasValue)
        {
            if (request.IsHidden.Value)
                category.Hide();
            else
                category.Show();
        }

        if (request.TaxCategoryId.HasValue)
        {
            // Guid.Empty means "clear" and maps to a null TaxCategoryId. Any other Guid sets that
            // tax category.
            var taxCategoryId = request.TaxCategoryId.Value != Guid.Empty
                ? new TaxCategoryId(request.TaxCategoryId.Value)
                : null;
            category.SetTaxCategory(taxCategoryId);
        }

        if (request.DeductiblePercent.HasValue)
        {
            category.SetDeductiblePercent(request.DeductiblePercent.Value);
        }

        // Reached only if every setter above returned without throwing.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return Unit.Value;
    }
}
