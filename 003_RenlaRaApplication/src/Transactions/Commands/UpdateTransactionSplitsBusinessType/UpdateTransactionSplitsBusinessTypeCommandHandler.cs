/*
 * Sets one business type on every split of a transaction. The transaction is loaded together with
 * its splits, and each split gets the requested type. The result is the number of splits changed.
 * A missing or non-split transaction returns 0 with no write.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Transactions.Commands.UpdateTransactionSplitsBusinessType;

public record UpdateTransactionSplitsBusinessTypeCommand(Guid TransactionId, BusinessType BusinessType)
    : ICommand<int>;

public class UpdateTransactionSplitsBusinessTypeCommandHandler
    : IRequestHandler<UpdateTransactionSplitsBusinessTypeCommand, int>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly IUnitOfWork _unitOfWork;

    public UpdateTransactionSplitsBusinessTypeCommandHandler(
        ITransactionRepository transactionRepository,
        IUnitOfWork unitOfWork)
    {
        _transactionRepository = transactionRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<int> Handle(
        UpdateTransactionSplitsBusinessTypeCommand request,
        CancellationToken cancellationToken)
    {
        var transactionId = new TransactionId(request.TransactionId);

        // The with-splits load is needed so the Splits collection is populated before the loop
        // iterates it.
        var transaction = await _transactionRepository.GetByIdWithSplitsAsync(transactionId, cancellationToken);

        // A missing transaction and a non-split one both return 0, so the caller cannot tell the
        // two cases apart.
        if (transaction is null || !transaction.IsSplit)
        {
            return 0;
        }

        var updatedCount = 0;

        foreach (var split in transaction.Splits)
        {
            split.SetBusinessType(request.BusinessType, null);
            updatedCount++;
        }

        // The count equals the number of splits, so a split transaction whose Splits collection is
        // empty skips both update and save.
        if (updatedCount > 0)
        {
            await _transactionRepository.UpdateAsync(transaction, cancellationToken);
            await _unitOfWork.SaveChangesAsync(cancellationToken);
        }

        return updatedCount;
    }
}
