/*
 * Validates a partial update of a payee master record, where the optional fields in Request are
 * checked only when supplied. The payee id must be non-empty and resolve to a stored payee. A
 * supplied name is capped at 500 characters, a supplied default category must exist, and a
 * supplied business type must be a defined enum value.
 */
using FluentValidation;
using RenlaRa.Application.Payees.Commands.UpdatePayeeMaster;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Payees.Validators;

public class UpdatePayeeMasterCommandValidator : AbstractValidator<UpdatePayeeMasterCommand>
{
    private readonly IPayeeMasterRepository _payeeRepository;
    private readonly ICategoryRepository _categoryRepository;

    public UpdatePayeeMasterCommandValidator(
        IPayeeMasterRepository payeeRepository,
        ICategoryRepository categoryRepository)
    {
        _payeeRepository = payeeRepository;
        _categoryRepository = categoryRepository;

        RuleFor(x => x.Id)
            .NotEmpty()
            .WithMessage("Payee ID is required.")
            .WithErrorCode("OL-PAY-010");

        RuleFor(x => x.Id)
            .MustAsync(PayeeMustExist)
            .WithMessage("Payee not found.")
            .WithErrorCode("OL-PAY-011");

        // A null name skips the length check entirely, and an empty string passes because only the
        // length is limited.
        RuleFor(x => x.Request.Name)
            .MaximumLength(500)
            .WithMessage("Payee name must not exceed 500 characters.")
            .WithErrorCode("OL-PAY-012")
            .When(x => x.Request.Name is not null);

        // Null and Guid.Empty both skip this rule, so the category lookup runs only for a real id.
        RuleFor(x => x.Request.DefaultCategoryId)
            .MustAsync(CategoryMustExist)
            .WithMessage("Default category does not exist.")
            .WithErrorCode("OL-PAY-013")
            .When(x => x.Request.DefaultCategoryId.HasValue && x.Request.DefaultCategoryId.Value != Guid.Empty);

        // The rule applies only when a value is present, so a null business type always passes.
        RuleFor(x => x.Request.DefaultBusinessType)
            .IsInEnum()
            .WithMessage("Invalid business type.")
            .When(x => x.Request.DefaultBusinessType.HasValue);
    }

    private async Task<bool> PayeeMustExist(Guid id, CancellationToken cancellationToken)
    {
        var payeeId = new PayeeId(id);
        var payee = await _payeeRepository.GetByIdAsync(payeeId, cancellationToken);
        return payee is not null;
    }

    /// <summary>
    /// Repeats the null and empty guard from the When clause, so the method returns true without a
    /// lookup even if it is reached without that condition.
    /// </summary>
    private async Task<bool> CategoryMustExist(Guid? categoryId, CancellationToken cancellationToken)
    {
        if (!categoryId.HasValue || categoryId.Value == Guid.Empty)
            return true;
        var catId = new CategoryId(categoryId.Value);
        var category = await _categoryRepository.GetByIdAsync(catId, cancellationToken);
        return category is not null;
    }
}
