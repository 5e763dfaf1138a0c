/*
 * Checks that an increment-usage command names a payee id that is not Guid.Empty and that the
 * payee repository finds it; the async existence rule means ValidateAsync is required.
 */
using FluentValidation;
using RenlaRa.Application.Payees.Commands.IncrementPayeeUsage;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Payees.Validators;

public class IncrementPayeeUsageCommandValidator : AbstractValidator<IncrementPayeeUsageCommand>
{
    private readonly IPayeeMasterRepository _payeeRepository;

    public IncrementPayeeUsageCommandValidator(IPayeeMasterRepository payeeRepository)
    {
        _payeeRepository = payeeRepository;

        RuleFor(x => x.PayeeId)
            .NotEmpty().WithMessage("Payee ID is required.")
            .WithErrorCode("OL-PAY-030")
            .MustAsync(PayeeMustExist).WithMessage("Payee not found.")
            .WithErrorCode("OL-PAY-031");
    }

    /// <summary>
    /// Wraps the raw Guid in PayeeId and reports existence as a non-null lookup result.
    /// </summary>
    private async Task<bool> PayeeMustExist(Guid id, CancellationToken cancellationToken)
    {
        var payeeId = PayeeId.From(id);
        var payee = await _payeeRepository.GetByIdAsync(payeeId, cancellationToken);
        return payee is not null;
    }
}
