/*
 * Checks a delete request before it runs. The transaction ID must be non-empty, must name a stored
 * transaction, and that transaction must not be reconciled. The two async rules each load the
 * transaction from the repository on their own, so a valid request costs two lookups. Both pass on
 * an empty ID or on a missing row, so each bad input is reported by one rule only.
 */
using FluentValidation;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Transactions.Commands.DeleteTransaction;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Transactions.Validators;

/// <summary>
/// Validator for DeleteTransactionCommand.
/// </summary>
public class DeleteTransactionCommandValidator : AbstractValidator<DeleteTransactionCommand>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly ILogger<DeleteTransactionCommandValidator> _logger;
    /// <summary>
    /// Read only for the not-found warning, to record which database file was open when the lookup
    /// failed.
    /// </summary>
    private readonly IDatabasePathProvider _pathProvider;

    public DeleteTransactionCommandValidator(
        ITransactionRepository transactionRepository,
        ILogger<DeleteTransactionCommandValidator> logger,
        IDatabasePathProvider pathProvider)
    {
        _transactionRepository = transactionRepository;
        _logger = logger;
        _pathProvider = pathProvider;

        RuleFor(x => x.Id)
            .NotEmpty()
                .WithMessage("Transaction ID is required.");

        RuleFor(x => x.Id)
            .MustAsync(TransactionMustExist)
                .WithMessage("Transaction not found.")
                .WithErrorCode("OL-TXN-100");

        RuleFor(x => x.Id)
            .MustAsync(TransactionMustNotBeReconciled)
                .WithMessage("Cannot delete a reconciled transaction.")
                .WithErrorCode("OL-TXN-101");
    }

    /// <summary>
    /// Returns true when the ID names a stored transaction. A missing one is also logged with the
    /// current database path and open-file flag before the rule fails.
    /// </summary>
    private async Task<bool> TransactionMustExist(Guid id, CancellationToken cancellationToken)
    {
        // If ID is empty, it fails the NotEmpty rule, but we shouldn't crash here
        if (id == Guid.Empty)
            return true;

        var transactionId = new TransactionId(id);
        var transaction = await _transactionRepository.GetByIdAsync(transactionId, cancellationToken);

        if (transaction == null)
        {
            _logger.LogWarning(
                "[DeleteValidator] Transaction {TransactionId} not found. " +
                "DatabasePath={DbPath}, HasOpenFile={HasOpenFile}",
                id,
                _pathProvider.CurrentPath ?? "(null)",
                _pathProvider.HasOpenFile);
        }

        return transaction is not null;
    }

    private async Task<bool> TransactionMustNotBeReconciled(Guid id, CancellationToken cancellationToken)
    {
        // Not Reconciled rule should only run if ID is not empty
        if (id == Guid.Empty)
            return true;

        var transactionId = new TransactionId(id);
        var transaction = await _transactionRepository.GetByIdAsync(transactionId, cancellationToken);

        // A missing transaction passes here because the existence rule already reports it, so
        // returning false would add a second, misleading reconciled error.
        if (transaction == null)
            return true;

        return !transaction.IsReconciled;
    }
}
