/*
 * Validates a request to set a payee's default category and business type before it is handled.
 * Both ids must be non-empty and must resolve through their repositories, and the business type
 * must be a defined enum value. Each failure carries its own error code.
 */
using FluentValidation;
using RenlaRa.Application.Payees.Commands.SetPayeeDefaults;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Payees.Validators;

public class SetPayeeDefaultsCommandValidator : AbstractValidator<SetPayeeDefaultsCommand>
{
    private readonly IPayeeMasterRepository _payeeRepository;
    private readonly ICategoryRepository _categoryRepository;

    public SetPayeeDefaultsCommandValidator(
        IPayeeMasterRepository payeeRepository,
        ICategoryRepository categoryRepository)
    {
        _payeeRepository = payeeRepository;
        _categoryRepository = categoryRepository;

        RuleFor(x => x.PayeeId)
            .NotEmpty()
            .WithMessage("Payee ID is required.")
            .WithErrorCode("OL-PAY-020");

        // This is a separate rule from the NotEmpty check above, so it is evaluated on its own and
        // queries the repository with whatever id was supplied, including an empty one.
        RuleFor(x => x.PayeeId)
            .MustAsync(PayeeMustExist)
            .WithMessage("Payee not found.")
            .WithErrorCode("OL-PAY-021");

        RuleFor(x => x.CategoryId)
            .NotEmpty()
            .WithMessage("Category ID is required.")
            .WithErrorCode("OL-PAY-022");

        // This rule is also independent of the NotEmpty rule, so the category repository is asked
        // about any id, even an empty one.
        RuleFor(x => x.CategoryId)
            .MustAsync(CategoryMustExist)
            .WithMessage("Category does not exist.")
            .WithErrorCode("OL-PAY-023");

        // IsInEnum rejects numeric values cast to the enum type that match no declared member.
        RuleFor(x => x.BusinessType)
            .IsInEnum()
            .WithMessage("Invalid business type.")
            .WithErrorCode("OL-PAY-024");
    }

    /// <summary>
    /// Wraps the raw Guid in a PayeeId and treats any non-null repository result as proof that the
    /// payee exists.
    /// </summary>
    private async Task<bool> PayeeMustExist(Guid id, CancellationToken cancellationToken)
    {
        var payeeId = new PayeeId(id);
        var payee = await _payeeRepository.GetByIdAsync(payeeId, cancellationToken);
        return payee is not null;
    }

    private async Task<bool> CategoryMustExist(Guid categoryId, CancellationToken cancellationToken)
    {
        var catId = new CategoryId(categoryId);
        var category = await _categoryRepository.GetByIdAsync(catId, cancellationToken);
        return category is not null;
    }
}
