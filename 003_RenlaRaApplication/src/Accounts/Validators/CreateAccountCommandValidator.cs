/*
 * Validates the fields of a create-account request and asks the repository whether an account
 * already uses the requested name. Length and enum rules cover the name, currency code and
 * classification fields. The opening date is checked only when one is supplied.
 */
using FluentValidation;
using RenlaRa.Application.Accounts.Commands.CreateAccount;
using RenlaRa.Domain.Accounts;

namespace RenlaRa.Application.Accounts.Validators;

public class CreateAccountCommandValidator : AbstractValidator<CreateAccountCommand>
{
    private readonly IAccountRepository _accountRepository;

    public CreateAccountCommandValidator(IAccountRepository accountRepository)
    {
        _accountRepository = accountRepository;

        RuleFor(x => x.Request.Name)
            .NotEmpty()
                .WithErrorCode("OL-ACC-001")
                .WithMessage("Account name is required.")
            .MaximumLength(200)
                .WithMessage("Account name must not exceed 200 characters.")
            .MustAsync(BeUniqueName)
                .WithErrorCode("OL-ACC-002")
                .WithMessage("An account with this name already exists.");

        // Only length is enforced, so any three-character string passes; case and membership in a
        // currency list are not tested.
        RuleFor(x => x.Request.CurrencyCode)
            .NotEmpty()
                .WithMessage("Currency code is required.")
            .Length(3)
                .WithMessage("Currency code must be exactly 3 characters.");

        // Compared with today's date on the local clock; the When clause skips the rule for a null
        // date, so an absent opening date passes.
        RuleFor(x => x.Request.OpeningDate)
            .LessThanOrEqualTo(DateOnly.FromDateTime(DateTime.Today))
                .WithErrorCode("OL-ACC-004")
                .WithMessage("Opening date cannot be in the future.")
            .When(x => x.Request.OpeningDate.HasValue);

        // IsInEnum rejects integer values cast to the enum that match no defined member.
        RuleFor(x => x.Request.Type)
            .IsInEnum()
                .WithErrorCode("OL-ACC-003")
                .WithMessage("Invalid account type.");

        RuleFor(x => x.Request.FinancialClass)
            .IsInEnum()
                .WithMessage("Invalid financial class.");

        RuleFor(x => x.Request.UsageType)
            .IsInEnum()
                .WithMessage("Invalid usage type.");
    }

    private async Task<bool> BeUniqueName(string name, CancellationToken cancellationToken)
    {
        // Blank names return true so that only the NotEmpty rule reports them, and the repository
        // is not queried.
        if (string.IsNullOrWhiteSpace(name))
            return true;

        // Valid only when the repository reports no existing account with this name.
        return !await _accountRepository.NameExistsAsync(name, ct: cancellationToken);
    }
}
