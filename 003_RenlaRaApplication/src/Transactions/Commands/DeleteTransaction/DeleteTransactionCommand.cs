/*
 * Deletes a transaction by id, or marks it excluded when it was imported, then recomputes the
 * owning account's balance. The handler loads the transaction, unlinks any transfer pair on both
 * sides, and refuses reconciled entries unless the command allows reconciled changes. Changes are
 * saved before the balance is recomputed, so that the repository sum queried afterwards sees them.
 * A second save then stores the new balance.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Transactions.Commands.DeleteTransaction;

/// <summary>
/// Setting AllowReconciledModification lets a reconciled transaction be unreconciled and then
/// removed or excluded instead of raising ConflictException.
/// </summary>
public record DeleteTransactionCommand(
    Guid Id, 
    bool AllowReconciledModification = false) : ICommand<Unit>;

public class DeleteTransactionCommandHandler : IRequestHandler<DeleteTransactionCommand, Unit>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly IUnitOfWork _unitOfWork;

    public DeleteTransactionCommandHandler(
        ITransactionRepository transactionRepository,
        IAccountRepository accountRepository,
        IUnitOfWork unitOfWork)
    {
        _transactionRepository = transactionRepository;
        _accountRepository = accountRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Unit> Handle(DeleteTransactionCommand command, CancellationToken cancellationToken)
    {
        var transactionId = TransactionId.From(command.Id);
        var transaction = await _transactionRepository.GetByIdAsync(transactionId, cancellationToken);

        // An unknown id stops here, before any transfer pair is touched.
        if (transaction == null)
            throw new NotFoundException(nameof(Transaction), command.Id);

        // If transfer, unlink both sides
        if (transaction.TransferPairId != null)
        {
            var pairId = transaction.TransferPairId;
            // The paired side may already be gone; this side is unlinked either way.
            var pairedTransaction = await _transactionRepository.GetByIdAsync(pairId, cancellationToken);
            
            if (pairedTransaction != null)
            {
                pairedTransaction.UnlinkTransfer();
            }
            
            transaction.UnlinkTransfer();
        }

        if (transaction.IsImported)
        {
            // Imported and reconciled without permission is refused before anything is changed.
            if (transaction.IsReconciled && !command.AllowReconciledModification)
            {
                throw new ConflictException("Reconciled transactions cannot be deleted.");
            }

            if (transaction.IsReconciled)
            {
                transaction.Unreconcile();
            }

            // Imported transactions = Excluded
            transaction.MarkAsExcluded();
            // The row is kept with Excluded status, which is the status the purge command later
            // selects.
            await _transactionRepository.UpdateAsync(transaction, cancellationToken);
            
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            
            // The account is read after the save. A missing account just skips recalculation.
            var account = await _accountRepository.GetByIdAsync(transaction.AccountId, cancellationToken);
            if (account != null)
            {
                await RecalculateAccountBalanceAsync(account, cancellationToken);
                await _unitOfWork.SaveChangesAsync(cancellationToken);
            }
        }
        else
        {
            // Blocked when CanDelete is false, unless the transaction is reconciled and the
            // command allows it. For example, CanDelete false, reconciled, allow true passes;
            // CanDelete false, not reconciled, throws whatever the flag says.
            if (!transaction.CanDelete && !(transaction.IsReconciled && command.AllowReconciledModification))
            {
                throw new ConflictException("Reconciled transactions cannot be deleted.");
            }

            if (transaction.IsReconciled)
            {
                transaction.Unreconcile();
            }

            // The id is captured first so that the account can still be looked up after the
            // transaction is removed.
            var accountId = transaction.AccountId;
            await _transactionRepository.DeleteAsync(transaction, cancellationToken);
            await _unitOfWork.SaveChangesAsync(cancellationToken);

            var account = await _accountRepository.GetByIdAsync(accountId, cancellationToken);
            if (account != null)
            {
                await RecalculateAccountBalanceAsync(account, cancellationToken);
                await _unitOfWork.SaveChangesAsync(cancellationToken);
            }
        }

        return Unit.Value;
    }

    /// <summary>
    /// Sums every transaction of the account from DateOnly.MinValue to MaxValue, so all dates
    /// count. Opening balance 100 and sum -30 give 70 in the account's currency. It does not save;
    /// the caller does.
    /// </summary>
    private async Task RecalculateAccountBalanceAsync(Account account, CancellationToken cancellationToken)
    {
        var sum = await _transactionRepository.GetSumByAccountAndDateRangeAsync(
            account.Id, 
            DateOnly.MinValue, 
            DateOnly.MaxValue, 
            cancellationToken);
        
        // The balance = OpeningBalance + Sum of Transactions
        var totalBalance = account.OpeningBalance.Amount + sum;
        var updatedBalance = new Money(totalBalance, account.Currency);
        account.UpdateBalance(updatedBalance);
    }
}
