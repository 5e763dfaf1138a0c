/*
 * Accepts the stored AI suggestion on one transaction. The handler loads the transaction by id and
 * rejects the request if the transaction is missing (NotFoundException) or has no suggestion
 * (ConflictException). Otherwise it calls the domain's AcceptAiSuggestion and then
 * SaveChangesAsync. The transaction is never passed to SaveChangesAsync, so the change reaches
 * storage only through the unit of work.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Transactions.Commands.AcceptAISuggestion;

/// <summary>
/// Command to accept an AI suggestion and persist it to the database.
/// </summary>
public record AcceptAISuggestionCommand(Guid TransactionId) : ICommand<Unit>;

/// <summary>
/// Handles accepting an AI suggestion for a transaction.
/// </summary>
public class AcceptAISuggestionCommandHandler : IRequestHandler<AcceptAISuggestionCommand, Unit>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly IUnitOfWork _unitOfWork;

    public AcceptAISuggestionCommandHandler(
        ITransactionRepository transactionRepository,
        IUnitOfWork unitOfWork)
    {
        _transactionRepository = transactionRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Unit> Handle(AcceptAISuggestionCommand command, CancellationToken cancellationToken)
    {
        var transactionId = TransactionId.From(command.TransactionId);
        var transaction = await _transactionRepository.GetByIdAsync(transactionId, cancellationToken);

        if (transaction is null)
            throw new NotFoundException("Transaction", command.TransactionId);

        // This check runs before AcceptAiSuggestion, so a transaction without a suggestion is
        // reported as a conflict and the domain method is never reached.
        if (!transaction.HasAiSuggestion)
            throw new ConflictException("Transaction does not have an AI suggestion to accept.");

        transaction.AcceptAiSuggestion();

        // The save runs only after both checks pass, so a rejected request writes nothing.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return Unit.Value;
    }
}
