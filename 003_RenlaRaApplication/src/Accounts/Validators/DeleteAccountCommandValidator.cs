/*
 * Validates a delete-account request: the id must be non-empty, and an account with that id must
 * exist in the repository.
 */
using FluentValidation;
using RenlaRa.Application.Accounts.Commands.DeleteAccount;
using RenlaRa.Domain.Accounts;

namespace RenlaRa.Application.Accounts.Validators;

public class DeleteAccountCommandValidator : AbstractValidator<DeleteAccountCommand>
{
    private readonly IAccountRepository _accountRepository;

    public DeleteAccountCommandValidator(IAccountRepository accountRepository)
    {
        _accountRepository = accountRepository;

        RuleFor(x => x.Id)
            .NotEmpty()
                .WithMessage("Account ID is required.");

        // The existence check is written as a separate rule on the whole command, so it reports
        // its own error code apart from the id rule.
        RuleFor(x => x)
            .MustAsync(AccountMustExist)
                .WithErrorCode("OL-ACC-100")
                .WithMessage("Account not found.");
    }

    private async Task<bool> AccountMustExist(
        DeleteAccountCommand command,
        CancellationToken cancellationToken)
    {
        // Wraps the raw id with AccountId.From before asking the repository.
        return await _accountRepository.ExistsAsync(AccountId.From(command.Id), cancellationToken);
    }
}
