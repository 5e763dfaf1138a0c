/*
 * Validates a create-transaction command with FluentValidation rules that the constructor
 * registers. Field rules check amount, payee, date, memo and business portion. Account and
 * category existence are checked through the two repositories. Split rules run only when a
 * non-empty split list is sent: one rule checks the whole list's total and size, then each split
 * is checked alone. Because two rules are async, callers must run the validator with
 * ValidateAsync; FluentValidation throws if they are run by the synchronous Validate.
 */
using FluentValidation;
using RenlaRa.Application.Transactions.Commands.CreateTransaction;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Transactions.Validators;

/// <summary>
/// Validates the <see cref="CreateTransactionCommand"/> request data.
/// </summary>
public class CreateTransactionCommandValidator
    : AbstractValidator<CreateTransactionCommand>
{
    private readonly IAccountRepository _accountRepository;
    private readonly ICategoryRepository _categoryRepository;

    public CreateTransactionCommandValidator(
        IAccountRepository accountRepository,
        ICategoryRepository categoryRepository)
    {
        _accountRepository = accountRepository;
        _categoryRepository = categoryRepository;

        // Under the default cascade mode both checks run. That is why AccountMustExist still
        // receives Guid.Empty and must answer true for it, so an empty ID reports only OL-TXN-001.
        RuleFor(x => x.Request.AccountId)
            .NotEmpty().WithMessage("Account ID is required.")
            .WithErrorCode("OL-TXN-001")
            .MustAsync(AccountMustExist).WithMessage("Account not found.")
            .WithErrorCode("OL-TXN-002");

        // Only zero is rejected, so both positive and negative amounts pass here.
        RuleFor(x => x.Request.Amount)
            .NotEqual(0).WithMessage("Transaction amount cannot be zero.")
            .WithErrorCode("OL-TXN-003");

        RuleFor(x => x.Request.Payee)
            .NotEmpty().WithMessage("Payee name is required.")
            .WithErrorCode("OL-TXN-004")
            .MaximumLength(500).WithMessage("Payee name must not exceed 500 characters.");

        RuleFor(x => x.Request.Date)
            .NotEmpty().WithMessage("Transaction date is required.");

        RuleFor(x => x.Request.Memo)
            .MaximumLength(1000).WithMessage("Memo must not exceed 1000 characters.")
            .WithErrorCode("OL-TXN-009")
            .When(x => x.Request.Memo is not null);

        RuleFor(x => x.Request.CategoryId)
            .MustAsync(CategoryMustExist).WithMessage("Category not found.")
            .WithErrorCode("OL-TXN-010")
            .When(x => x.Request.CategoryId.HasValue);

        RuleFor(x => x.Request.BusinessPortion)
            .NotNull()
            .WithMessage("Business portion is required when business type is Mixed.")
            .WithErrorCode("OL-TXN-006")
            .When(x => x.Request.BusinessType == BusinessType.Mixed);

        // The range applies whenever a portion is given, whatever the business type: a portion of
        // 150 fails even for a non-Mixed transaction.
        RuleFor(x => x.Request.BusinessPortion)
            .InclusiveBetween(0m, 100m)
            .When(x => x.Request.BusinessPortion.HasValue)
            .WithMessage("Business portion must be between 0 and 100.");

        // Split amounts must sum to the transaction amount when splits are provided
        RuleFor(x => x.Request)
            .Must(SplitsMustSumToAmount)
            .When(x => x.Request.Splits is { Count: > 0 })
            .WithMessage("Split amounts must sum to the transaction amount.")
            .WithErrorCode("OL-TXN-007");

        // Minimum split count validation
        RuleFor(x => x.Request.Splits)
            .Must(splits => splits is null || splits.Count >= 2)
            .When(x => x.Request.Splits is { Count: > 0 })
            .WithMessage("Split transactions must have at least 2 splits.")
            .WithErrorCode("OL-TXN-008");

        // Validate each split
        When(x => x.Request.Splits is { Count: > 0 }, () =>
        {
            // Each split is checked on its own, in addition to the list-level rules above. For
            // example, one split of 50 against an amount of 50 passes the sum rule but fails the
            // two-split minimum.
            RuleForEach(x => x.Request.Splits)
                .ChildRules(split =>
                {
                    split.RuleFor(s => s.Amount)
                        .NotEqual(0).WithMessage("Split amount cannot be zero.");

                    split.RuleFor(s => s.BusinessPortion)
                        .NotNull()
                        .WithMessage("Business portion is required when split business type is Mixed.")
                        .When(s => s.BusinessType == BusinessType.Mixed);

                    split.RuleFor(s => s.BusinessPortion)
                        .InclusiveBetween(0m, 100m)
                        .When(s => s.BusinessPortion.HasValue)
                        .WithMessage("Split business portion must be between 0 and 100.");
                });
        });
    }

    private async Task<bool> AccountMustExist(Guid accountId, CancellationToken cancellationToken)
    {
        if (accountId == Guid.Empty)
        {
            // Already caught by NotEmpty rule
            return true;
        }

        // The raw Guid is wrapped in the domain's AccountId type before the repository lookup.
        var id = new AccountId(accountId);
        return await _accountRepository.ExistsAsync(id, cancellationToken);
    }

    private static bool SplitsMustSumToAmount(
        RenlaRa.Application.Transactions.DTOs.CreateTransactionRequest request)
    {
        // The When guard on the rule already skips empty lists, so this branch only keeps the
        // method correct if it is called directly.
        if (request.Splits is null || request.Splits.Count == 0)
        {
            return true;
        }

        // Split amounts keep their own signs, but the amount's sign is dropped. For an amount of
        // -100, splits of 60 and 40 pass, while -60 and -40 sum to -100 and fail.
        var splitSum = request.Splits.Sum(s => s.Amount);
        // Splits are parts of the amount's size, so they are compared with its absolute value.
        // Tolerance is below one cent, not exact equality: splits 33.33 + 33.33 + 33.34 against
        // 100.00 pass, while a total off by 0.01 fails.
        return Math.Abs(splitSum - Math.Abs(request.Amount)) < 0.01m;
    }

    private async Task<bool> CategoryMustExist(Guid? categoryId, CancellationToken cancellationToken)
    {
        // Guid.Empty counts as "no category" and passes without any error. This differs from
        // AccountId, where the NotEmpty rule rejects an empty value.
        if (!categoryId.HasValue || categoryId.Value == Guid.Empty)
        {
            return true;
        }

        var id = new CategoryId(categoryId.Value);
        return await _categoryRepository.ExistsAsync(id, cancellationToken);
    }
}
