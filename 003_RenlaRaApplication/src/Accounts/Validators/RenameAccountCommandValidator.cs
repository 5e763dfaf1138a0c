/*
 * Validates a rename command with FluentValidation. The id must be non-empty and the new name
 * present and at most 200 characters. The repository is then asked whether the name already
 * exists, given this account's id.
 */
using FluentValidation;
using RenlaRa.Domain.Accounts;

namespace RenlaRa.Application.Accounts.Validators;

public class RenameAccountCommandValidator : AbstractValidator<Commands.RenameAccount.RenameAccountCommand>
{
    private readonly IAccountRepository _accountRepository;

    public RenameAccountCommandValidator(IAccountRepository accountRepository)
    {
        _accountRepository = accountRepository;

        RuleFor(x => x.Id)
            .NotEmpty()
            .WithMessage("Account ID is required.");

        RuleFor(x => x.NewName)
            .NotEmpty()
            .WithErrorCode("OL-ACC-001")
            .WithMessage("Account name is required.")
            .MaximumLength(200)
            .WithMessage("Account name must not exceed 200 characters.");

        // The rule targets the whole command because the uniqueness check needs both Id and
        // NewName.
        RuleFor(x => x)
            .MustAsync(NameMustBeUnique)
            .WithErrorCode("OL-ACC-002")
            .WithMessage("An account with this name already exists.");
    }

    private async Task<bool> NameMustBeUnique(Commands.RenameAccount.RenameAccountCommand command, CancellationToken cancellationToken)
    {
        // Blank names return true so this check adds no second error, since the NotEmpty rule on
        // NewName already reports them.
        if (string.IsNullOrWhiteSpace(command.NewName))
            return true;
        return !await _accountRepository.NameExistsAsync(command.NewName, AccountId.From(command.Id), cancellationToken);
    }
}
