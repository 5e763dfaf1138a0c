/*
 * Validates a payee-master creation command before it is handled. The name must be non-blank and
 * at most 500 characters, and the business type must be a defined enum value. A supplied default
 * category must be found through the category repository. Because one rule is asynchronous, the
 * validator must be run with ValidateAsync.
 */
using FluentValidation;
using RenlaRa.Application.Payees.Commands.CreatePayeeMaster;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Payees.Validators;

public class CreatePayeeMasterCommandValidator : AbstractValidator<CreatePayeeMasterCommand>
{
    private readonly ICategoryRepository _categoryRepository;

    public CreatePayeeMasterCommandValidator(ICategoryRepository categoryRepository)
    {
        _categoryRepository = categoryRepository;

        // Each WithMessage/WithErrorCode pair binds to the check just before it, so an empty name
        // reports OL-PAY-001 and a 501-character name reports OL-PAY-002.
        RuleFor(x => x.Name)
            .NotEmpty().WithMessage("Payee name is required.")
            .WithErrorCode("OL-PAY-001")
            .MaximumLength(500).WithMessage("Payee name must not exceed 500 characters.")
            .WithErrorCode("OL-PAY-002");

        // DefaultCategoryId when provided must exist
        RuleFor(x => x.DefaultCategoryId)
            .MustAsync(CategoryMustExist)
            .When(x => x.DefaultCategoryId.HasValue)
            .WithMessage("Default category does not exist.")
            .WithErrorCode("OL-PAY-003");

        RuleFor(x => x.DefaultBusinessType)
            .IsInEnum().WithMessage("Invalid business type.")
            .WithErrorCode("OL-PAY-004");
    }

    /// <summary>
    /// Returns true for null as a second guard; otherwise it returns true only when the repository
    /// finds the category.
    /// </summary>
    private async Task<bool> CategoryMustExist(Guid? categoryId, CancellationToken cancellationToken)
    {
        if (!categoryId.HasValue)
            return true;

        var catId = CategoryId.From(categoryId.Value);
        var category = await _categoryRepository.GetByIdAsync(catId, cancellationToken);
        return category is not null;
    }
}
