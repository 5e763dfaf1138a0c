/*
 * Deletes or archives an account, depending on ForceHardDelete and on how many transactions it
 * has. After loading the account, or throwing NotFoundException, it counts all of its
 * transactions, active or not. It then takes one of three paths: a permanent delete when forced
 * and the count is zero, a failure result when forced and transactions exist, and an archive
 * otherwise.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Accounts.Commands.DeleteAccount;

/// <summary>
/// Handler for the DeleteAccountCommand.
/// </summary>
public class DeleteAccountCommandHandler : IRequestHandler<DeleteAccountCommand, DeleteAccountResult>
{
    private readonly IAccountRepository _accountRepository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly IUnitOfWork _unitOfWork;

    public DeleteAccountCommandHandler(
        IAccountRepository accountRepository,
        ITransactionRepository transactionRepository,
        IUnitOfWork unitOfWork)
    {
        _accountRepository = accountRepository;
        _transactionRepository = transactionRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<DeleteAccountResult> Handle(DeleteAccountCommand command, CancellationToken cancellationToken)
    {
        var accountId = AccountId.From(command.Id);
        var account = await _accountRepository.GetByIdAsync(accountId, cancellationToken)
            ?? throw new NotFoundException("Account", command.Id);

        // Check if account has transactions (including reconciled ones)
        var transactionCount = await _transactionRepository.GetCountByAccountAsync(accountId, activeOnly: false, cancellationToken);

        // Example: ForceHardDelete true with a count of 0 removes the account and returns
        // WasHardDeleted true with TransactionCount 0.
        if (command.ForceHardDelete && transactionCount == 0)
        {
            // No transactions, safe to hard delete
            await _accountRepository.DeleteAsync(account, cancellationToken);
            await _unitOfWork.SaveChangesAsync(cancellationToken);
            
            return new DeleteAccountResult(
                Success: true,
                WasHardDeleted: true,
                WasArchived: false,
                TransactionCount: 0,
                Message: $"Account '{account.Name}' was permanently deleted.");
        }

        // Example: ForceHardDelete true with 3 transactions returns Success false and a message
        // that suggests archiving instead. Nothing is archived, deleted or saved, and the refusal
        // comes back as a result rather than an exception.
        if (command.ForceHardDelete && transactionCount > 0)
        {
            // Force hard delete requested but account has transactions
            return new DeleteAccountResult(
                Success: false,
                WasHardDeleted: false,
                WasArchived: false,
                TransactionCount: transactionCount,
                Message: $"Cannot permanently delete account '{account.Name}' because it has {transactionCount} transaction(s). Archive instead.");
        }

        // Default: Archive the account
        account.Archive();
        // This archive path is reached whenever ForceHardDelete is false, whatever the count, and
        // the account itself is kept.
        await _accountRepository.UpdateAsync(account, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // TransactionCount is reported on the archive path too, and the message mentions it only
        // when it is above zero.
        return new DeleteAccountResult(
            Success: true,
            WasHardDeleted: false,
            WasArchived: true,
            TransactionCount: transactionCount,
            Message: transactionCount > 0
                ? $"Account '{account.Name}' was archived (has {transactionCount} transaction(s))."
                : $"Account '{account.Name}' was archived.");
    }
}
