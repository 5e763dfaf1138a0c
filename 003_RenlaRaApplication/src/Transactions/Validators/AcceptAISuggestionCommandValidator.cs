/*
 * Validates a command to accept a transaction's AI suggestion with three checks on TransactionId:
 * it is not empty, the transaction exists, and that transaction has an AI suggestion. Each async
 * check loads the transaction from the repository on its own. Each later check passes on input
 * that an earlier check already rejects, so one bad id yields one error rather than several. A
 * missing transaction is also logged as a warning with the current database path and whether a
 * file is open.
 */
using FluentValidation;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Transactions.Commands.AcceptAISuggestion;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Transactions.Validators;

public class AcceptAISuggestionCommandValidator : AbstractValidator<AcceptAISuggestionCommand>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly ILogger<AcceptAISuggestionCommandValidator> _logger;
    private readonly IDatabasePathProvider _pathProvider;

    public AcceptAISuggestionCommandValidator(
        ITransactionRepository transactionRepository,
        ILogger<AcceptAISuggestionCommandValidator> logger,
        IDatabasePathProvider pathProvider)
    {
        _transactionRepository = transactionRepository;
        _logger = logger;
        _pathProvider = pathProvider;

        RuleFor(x => x.TransactionId)
            .NotEmpty()
            .WithMessage("Transaction ID is required.");

        RuleFor(x => x.TransactionId)
            .MustAsync(TransactionMustExist)
            .WithMessage("Transaction not found.")
            .WithErrorCode("OL-TXN-100");

        RuleFor(x => x.TransactionId)
            .MustAsync(TransactionMustHaveAISuggestion)
            .WithMessage("Transaction does not have an AI suggestion.")
            .WithErrorCode("OL-TXN-300");
    }

    private async Task<bool> TransactionMustExist(Guid id, CancellationToken cancellationToken)
    {
        // An empty id passes here so that only the NotEmpty rule reports it, rather than a lookup
        // adding a second "not found" error.
        if (id == Guid.Empty) return true;

        var transactionId = new TransactionId(id);
        var transaction = await _transactionRepository.GetByIdAsync(transactionId, cancellationToken);

        if (transaction == null)
        {
            // The path and open-file flag are logged because a missing transaction may come from
            // the lookup reading a different or closed database.
            _logger.LogWarning(
                "[AcceptAIValidator] Transaction {TransactionId} not found. DatabasePath={DbPath}, HasOpenFile={HasOpenFile}",
                id,
                _pathProvider.CurrentPath ?? "(null)",
                _pathProvider.HasOpenFile);
        }

        return transaction != null;
    }

    private async Task<bool> TransactionMustHaveAISuggestion(Guid id, CancellationToken cancellationToken)
    {
        if (id == Guid.Empty) return true;

        var transactionId = new TransactionId(id);
        var transaction = await _transactionRepository.GetByIdAsync(transactionId, cancellationToken);

        // A missing transaction is already reported under OL-TXN-100, so passing here avoids a
        // second error for the same cause.
        if (transaction == null) return true;

        return transaction.HasAiSuggestion;
    }
}
