/*
 * Restores one excluded transaction by id. It returns false when the transaction does not exist or
 * its status is not Excluded. Otherwise it calls RestoreFromExclusion, updates, saves and returns
 * true.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Banking.Commands;

/// <summary>
/// 除外取引の復元ハンドラ
/// </summary>
public class RestoreExcludedTransactionCommandHandler : IRequestHandler<RestoreExcludedTransactionCommand, bool>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly IUnitOfWork _unitOfWork;

    /// <summary>初期化</summary>
    public RestoreExcludedTransactionCommandHandler(
        ITransactionRepository transactionRepository,
        IUnitOfWork unitOfWork)
    {
        _transactionRepository = transactionRepository;
        _unitOfWork = unitOfWork;
    }

    /// <summary>除外取引を復元する</summary>
    public async Task<bool> Handle(RestoreExcludedTransactionCommand request, CancellationToken cancellationToken)
    {
        var transactionId = new TransactionId(request.TransactionId);
        var transaction = await _transactionRepository.GetByIdAsync(transactionId, cancellationToken);

        if (transaction == null)
        {
            return false;
        }

        // Only Excluded transactions are restored; any other status returns false without saving.
        if (transaction.Status != TransactionStatus.Excluded)
        {
            return false;
        }

        transaction.RestoreFromExclusion();
        await _transactionRepository.UpdateAsync(transaction, cancellationToken);
        // Exceptions here are not caught and reach the caller.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return true;
    }
}
