/*
 * Removes the category from a single transaction and commits, refusing linked transfers. A missing
 * transaction raises NotFoundException and a transfer raises ConflictException, both before any
 * change is made.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Transactions.Commands.ClearCategory;

public record ClearCategoryCommand(
    Guid TransactionId
) : ICommand<Unit>;

public class ClearCategoryCommandHandler : IRequestHandler<ClearCategoryCommand, Unit>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly IUnitOfWork _unitOfWork;

    public ClearCategoryCommandHandler(
        ITransactionRepository transactionRepository,
        IUnitOfWork unitOfWork)
    {
        _transactionRepository = transactionRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Unit> Handle(ClearCategoryCommand command, CancellationToken cancellationToken)
    {
        var transactionId = TransactionId.From(command.TransactionId);
        // The null-coalescing throw makes an unknown id fail here, before the transfer check can
        // run.
        var transaction = await _transactionRepository.GetByIdAsync(transactionId, cancellationToken)
            ?? throw new NotFoundException("Transaction", command.TransactionId);

        // Reject category-clear on linked-transfer transactions
        if (transaction.IsTransfer)
        {
            throw new ConflictException("Cannot clear category on a linked transfer transaction.");
        }

        // Reached only after both checks pass, so a rejected request leaves the transaction
        // untouched.
        transaction.Uncategorize(Domain.Transactions.CategorySource.None);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return Unit.Value;
    }
}
