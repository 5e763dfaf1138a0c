/*
 * Checks an update request whose Request fields are optional: only the ID is checked on every
 * request, and each other field is checked only when supplied. The ID must be non-empty and name a
 * stored transaction, and a missing one is logged with the database path. A supplied amount must
 * not be zero, a supplied payee must be non-blank and at most 500 characters, and a supplied
 * category ID must exist in the category repository.
 */
using FluentValidation;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Transactions.Commands.UpdateTransaction;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Transactions.Validators;

public class UpdateTransactionCommandValidator : AbstractValidator<UpdateTransactionCommand>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly ICategoryRepository _categoryRepository;
    private readonly ILogger<UpdateTransactionCommandValidator> _logger;
    private readonly IDatabasePathProvider _pathProvider;

    public UpdateTransactionCommandValidator(
        ITransactionRepository transactionRepository,
        ICategoryRepository categoryRepository,
        ILogger<UpdateTransactionCommandValidator> logger,
        IDatabasePathProvider pathProvider)
    {
        _transactionRepository = transactionRepository;
        _categoryRepository = categoryRepository;
        _logger = logger;
        _pathProvider = pathProvider;

        RuleFor(x => x.Id)
            .NotEmpty()
                .WithMessage("Transaction ID is required.");

        RuleFor(x => x.Id)
            .MustAsync(TransactionMustExist)
                .WithMessage("Transaction not found.")
                .WithErrorCode("OL-TXN-100");

        // Amount is nullable: null means unchanged and skips the rule, while 0 fails with
        // OL-TXN-003.
        RuleFor(x => x.Request.Amount)
            .NotEqual(0)
                .When(x => x.Request.Amount.HasValue)
                .WithMessage("Transaction amount cannot be zero.")
                .WithErrorCode("OL-TXN-003");

        // A null payee means no change, while an empty or whitespace-only string such as "  "
        // fails, since FluentValidation's NotEmpty rejects both.
        RuleFor(x => x.Request.Payee)
            .NotEmpty()
                .When(x => x.Request.Payee != null)
                .WithMessage("Payee name cannot be empty.")
                .WithErrorCode("OL-TXN-004");

        RuleFor(x => x.Request.Payee)
            .MaximumLength(500)
                .When(x => x.Request.Payee != null)
                .WithMessage("Payee name must not exceed 500 characters.");

        RuleFor(x => x.Request.CategoryId)
            .MustAsync(CategoryMustExist)
                .When(x => x.Request.CategoryId.HasValue)
                .WithMessage("Category not found.")
                .WithErrorCode("OL-TXN-010");
    }

    /// <summary>
    /// Passes on an empty ID so only the NotEmpty rule reports it. Otherwise it loads the
    /// transaction and fails, with a warning, when none is found.
    /// </summary>
    private async Task<bool> TransactionMustExist(Guid id, CancellationToken cancellationToken)
    {
        if (id == Guid.Empty) return true;

        var transactionId = new TransactionId(id);
        var transaction = await _transactionRepository.GetByIdAsync(transactionId, cancellationToken);

        if (transaction == null)
        {
            _logger.LogWarning(
                "[UpdateValidator] Transaction {TransactionId} not found. " +
                "DatabasePath={DbPath}, HasOpenFile={HasOpenFile}",
                id,
                _pathProvider.CurrentPath ?? "(null)",
                _pathProvider.HasOpenFile);
        }

        return transaction is not null;
    }

    private async Task<bool> CategoryMustExist(Guid? categoryId, CancellationToken cancellationToken)
    {
        // An empty category GUID passes here, so it is not reported as a missing category.
        if (categoryId == null || categoryId.Value == Guid.Empty) return true;

        var id = new RenlaRa.Domain.Transactions.CategoryId(categoryId.Value);
        return await _categoryRepository.ExistsAsync(id, cancellationToken);
    }
}
