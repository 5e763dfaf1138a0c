/*
 * Validates a partial account update. The id must be non-empty and belong to an existing account.
 * Name and usage type are checked only when supplied: the name for length and for uniqueness
 * through the repository.
 */
using FluentValidation;
using RenlaRa.Domain.Accounts;

namespace RenlaRa.Application.Accounts.Validators;

public class UpdateAccountCommandValidator : AbstractValidator<Commands.UpdateAccount.UpdateAccountCommand>
{
    private readonly IAccountRepository _accountRepository;

    public UpdateAccountCommandValidator(IAccountRepository accountRepository)
    {
        _accountRepository = accountRepository;

        RuleFor(x => x.Id)
            .NotEmpty()
            .WithMessage("Account ID is required.");

        RuleFor(x => x)
            .MustAsync(AccountMustExist)
            .WithErrorCode("OL-ACC-100")
            .WithMessage("Account not found.");

        When(x => x.Request.Name != null, () =>
        {
            RuleFor(x => x.Request.Name!)
                .MaximumLength(200)
                .WithMessage("Account name must not exceed 200 characters.");

            RuleFor(x => x)
                .MustAsync(NameMustBeUnique)
                .WithErrorCode("OL-ACC-002")
                .WithMessage("An account with this name already exists.");
        });

        // IsInEnum rejects numeric values cast to the enum type that match no defined member.
        When(x => x.Request.UsageType.HasValue, () =>
        {
            RuleFor(x => x.Request.UsageType!.Value)
                .IsInEnum()
                .WithMessage("Invalid usage type.");
        });
    }

    private async Task<bool> AccountMustExist(Commands.UpdateAccount.UpdateAccountCommand command, CancellationToken cancellationToken)
    {
        // An empty id returns true so only the NotEmpty rule reports it, and the repository is not
        // queried with an empty id.
        if (command.Id == Guid.Empty)
            return true;
        return await _accountRepository.ExistsAsync(AccountId.From(command.Id), cancellationToken);
    }

    private async Task<bool> NameMustBeUnique(Commands.UpdateAccount.UpdateAccountCommand command, CancellationToken cancellationToken)
    {
        // Whitespace-only names pass here, and only MaximumLength applies to them, because this
        // validator has no NotEmpty rule for Name.
        if (string.IsNullOrWhiteSpace(command.Request.Name))
            return true;
        return !await _accountRepository.NameExistsAsync(command.Request.Name, AccountId.From(command.Id), cancellationToken);
    }
}
