/*
 * Permanently removes a transaction by Guid, but only when it is already in Excluded status. A
 * missing transaction or any other status returns false with nothing deleted, and a successful
 * delete is saved through the unit of work before returning true.
 */
using MediatR;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Banking.Commands;

/// <summary>
/// Permanently deletes a transaction whose status is Excluded.
/// </summary>
public record PermanentDeleteExcludedTransactionCommand(Guid TransactionId) : ICommand<bool>;

public class PermanentDeleteExcludedTransactionCommandHandler : IRequestHandler<PermanentDeleteExcludedTransactionCommand, bool>
{
    private readonly Domain.Transactions.ITransactionRepository _transactionRepository;
    private readonly Common.Interfaces.IUnitOfWork _unitOfWork;

    public PermanentDeleteExcludedTransactionCommandHandler(
        Domain.Transactions.ITransactionRepository transactionRepository,
        Common.Interfaces.IUnitOfWork unitOfWork)
    {
        _transactionRepository = transactionRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<bool> Handle(PermanentDeleteExcludedTransactionCommand request, CancellationToken cancellationToken)
    {
        var id = new Domain.Transactions.TransactionId(request.TransactionId);
        var transaction = await _transactionRepository.GetByIdAsync(id, cancellationToken);
        if (transaction == null) return false;

        // This check means a transaction must first be excluded before it can be deleted here.
        if (transaction.Status != Domain.Transactions.TransactionStatus.Excluded)
        {
            return false; // only delete already-excluded transactions
        }

        await _transactionRepository.DeleteAsync(transaction, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return true;
    }
}
