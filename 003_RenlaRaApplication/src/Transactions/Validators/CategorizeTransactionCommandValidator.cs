using FluentValidation;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Transactions.Commands.CategorizeTransaction;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Transactions.Validators;

/// <summary>
/// Validates <see cref="CategorizeTransactionCommand"/> before handler execution.
/// Ensures transaction exists, category exists, and business portion is valid.
/// </summary>
public class CategorizeTransactionCommandValidator : AbstractValidator<CategorizeTransactionCommand>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly ICategoryRepository _categoryRepository;
    private readonly ILogger<CategorizeTransactionCommandValidator> _logger;
    private readonly IDatabasePathProvider _pathProvider;

    /// <summary>
    /// Rules without a When clause run for every command; the business portion check applies only
    /// when BusinessType is Mixed, so other types pass with any value, e.g. 150.
    /// </summary>
    public CategorizeTransactionCommandValidator(
        ITransactionRepository transactionRepository,
        ICategoryRepository categoryRepository,
        ILogger<CategorizeTransactionCommandValidator> logger,
        IDatabasePathProvider pathProvider)
    {
        _transactionRepository = transactionRepository;
        _categoryRepository = categoryRepository;
        _logger = logger;
        _pathProvider = pathProvider;

        // OL-TXN-200: TransactionId required
        RuleFor(x => x.TransactionId)
            .NotEmpty()
            .WithMessage("Transaction ID is required.")
            .WithErrorCode("OL-TXN-200");

        // OL-TXN-201: CategoryId required
        RuleFor(x => x.CategoryId)
            .NotEmpty()
            .WithMessage("Category ID is required.")
            .WithErrorCode("OL-TXN-201");

        // OL-TXN-100: Transaction must exist
        RuleFor(x => x.TransactionId)
            .MustAsync(TransactionMustExist)
            .WithMessage("Transaction not found.")
            .WithErrorCode("OL-TXN-100");

        // OL-TXN-201: Category must exist (extended check)
        RuleFor(x => x.CategoryId)
            .MustAsync(CategoryMustExist)
            .WithMessage("Category not found.")
            .WithErrorCode("OL-TXN-201");

        // OL-TXN-202: Business portion validation for mixed business types
        RuleFor(x => x.BusinessPortion)
            .InclusiveBetween(0, 100)
            .WithMessage("Business portion must be between 0 and 100.")
            .WithErrorCode("OL-TXN-202")
            .When(x => x.BusinessType == BusinessType.Mixed);
    }

    /// <summary>
    /// Runs as an async rule, so the validator must be invoked with ValidateAsync; it performs one
    /// repository read per validation.
    /// </summary>
    private async Task<bool> TransactionMustExist(Guid id, CancellationToken cancellationToken)
    {
        // Guid.Empty counts as passing here so an empty ID yields only the OL-TXN-200 error from
        // NotEmpty, not a second "not found" error from the same property.
        if (id == Guid.Empty)
            return true; // Let NotEmpty handle it

        var validId = new TransactionId(id);
        var transaction = await _transactionRepository.GetByIdAsync(validId, cancellationToken);

        if (transaction is null)
        {
            // The open file path and flag are logged because a lookup against no renlara, or
            // the wrong one, also ends here; a null path is logged as "(null)".
            _logger.LogWarning(
                "[CategorizeValidator] Transaction {TransactionId} not found. DatabasePath={DbPath}, HasOpenFile={HasOpenFile}",
                id, _pathProvider.CurrentPath ?? "(null)", _pathProvider.HasOpenFile);
        }

        return transaction != null;
    }

    private async Task<bool> CategoryMustExist(Guid categoryId, CancellationToken cancellationToken)
    {
        // Same rule as for transactions: an empty category ID reports only the NotEmpty error, and
        // no repository lookup is made for it.
        if (categoryId == Guid.Empty)
            return true; // Let NotEmpty handle it

        var validId = new CategoryId(categoryId);
        return await _categoryRepository.ExistsAsync(validId, cancellationToken);
    }
}
