/*
 * Changes the category and/or memo of one split, chosen by its position in DisplayOrder, and can
 * also rename the whole transaction's payee, then saves through the unit of work. It returns false
 * only when the transaction is missing or the index is out of range, and true otherwise.
 */
using MediatR;
using RenlaRa.Domain.Transactions;
using RenlaRa.Application.Common.Interfaces;

namespace RenlaRa.Application.Banking.Commands;

public class UpdateTransactionSplitCategoryCommandHandler : IRequestHandler<UpdateTransactionSplitCategoryCommand, bool>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly IUnitOfWork _unitOfWork;

    public UpdateTransactionSplitCategoryCommandHandler(
        ITransactionRepository transactionRepository,
        IUnitOfWork unitOfWork)
    {
        _transactionRepository = transactionRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<bool> Handle(UpdateTransactionSplitCategoryCommand request, CancellationToken cancellationToken)
    {
        var transactionId = new TransactionId(request.TransactionId);
        var transaction = await _transactionRepository.GetByIdWithSplitsAsync(transactionId, cancellationToken);
        
        if (transaction == null)
        {
            return false;
        }

        // Get the split by index (order by DisplayOrder to match UI display)
        var orderedSplits = transaction.Splits.OrderBy(s => s.DisplayOrder).ToList();
        
        // With 3 splits only indices 0 to 2 are valid. An index of -1 or 3 returns false before
        // anything is modified.
        if (request.SplitIndex < 0 || request.SplitIndex >= orderedSplits.Count)
        {
            return false;
        }

        var split = orderedSplits[request.SplitIndex];

        // Update only the fields that were explicitly set
        if (request.UpdateCategory)
        {
            // When UpdateCategory is true and CategoryId is null, the category is cleared. When
            // the flag is false, any CategoryId sent is ignored.
            split.SetCategory(request.CategoryId.HasValue
                ? new CategoryId(request.CategoryId.Value)
                : null);
        }

        if (request.UpdateMemo)
        {
            split.SetMemo(request.Memo);
        }

        // Update payee if provided
        if (!string.IsNullOrWhiteSpace(request.PayeeDisplayName))
        {
            // The payee belongs to the transaction, not the split. A blank or whitespace name
            // leaves it unchanged, so this command cannot clear a payee.
            transaction.UpdatePayee(request.PayeeDisplayName);
        }

        // The save runs even when no field was requested to change, and the result is still true.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return true;
    }
}
