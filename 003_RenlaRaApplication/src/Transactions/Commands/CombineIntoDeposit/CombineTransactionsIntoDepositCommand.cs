/*
 * Merges two or more transactions that share an account and a sign into one new transaction whose
 * splits mirror the originals, then moves invoice payments onto it and retires the originals. All
 * originals are loaded and checked first, and the new parent and its splits are built in memory
 * before any write. The writes run through one ExecuteInTransactionAsync call: save the parent,
 * relink payments, exclude or delete the originals, then recompute the account balance. The new
 * parent's id is returned.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Transactions.Commands.CombineIntoDeposit;

public record CombineTransactionsIntoDepositCommand(
    IReadOnlyList<Guid> TransactionIds,
    DateOnly DepositDate,
    string PayeeName,
    string? Memo
) : ICommand<Guid>;

/// <summary>
/// Combines several transactions of one account into a single split deposit.
/// </summary>
public class CombineTransactionsIntoDepositCommandHandler : IRequestHandler<CombineTransactionsIntoDepositCommand, Guid>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly IInvoicePaymentRepository _invoicePaymentRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<CombineTransactionsIntoDepositCommandHandler> _logger;

    public CombineTransactionsIntoDepositCommandHandler(
        ITransactionRepository transactionRepository,
        IInvoicePaymentRepository invoicePaymentRepository,
        IAccountRepository accountRepository,
        IUnitOfWork unitOfWork,
        ILogger<CombineTransactionsIntoDepositCommandHandler> logger)
    {
        _transactionRepository = transactionRepository;
        _invoicePaymentRepository = invoicePaymentRepository;
        _accountRepository = accountRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<Guid> Handle(CombineTransactionsIntoDepositCommand command, CancellationToken cancellationToken)
    {
        // A null list or a single id is rejected, because two is the minimum.
        if (command.TransactionIds == null || command.TransactionIds.Count < 2)
        {
            throw new InvalidOperationException("Combine into Deposit requires at least 2 transactions.");
        }

        if (string.IsNullOrWhiteSpace(command.PayeeName))
        {
            throw new InvalidOperationException("Payee name is required for the combined deposit.");
        }

        var originals = new List<Transaction>(command.TransactionIds.Count);
        foreach (var id in command.TransactionIds)
        {
            var transactionId = TransactionId.From(id);
            // The load that includes splits is tried first, with a plain load as fallback;
            // NotFoundException is raised only when both return null.
            var transaction = await _transactionRepository.GetByIdWithSplitsAsync(transactionId, cancellationToken)
                ?? await _transactionRepository.GetByIdAsync(transactionId, cancellationToken)
                ?? throw new NotFoundException("Transaction", id);
            originals.Add(transaction);
        }

        // Every state check runs before any write, so one bad transaction stops the whole request
        // with nothing changed.
        foreach (var original in originals)
        {
            if (original.IsSplit)
            {
                throw new InvalidOperationException("Cannot combine a transaction that is already split into a deposit.");
            }

            if (original.TransferPairId is not null)
            {
                throw new InvalidOperationException("Cannot combine transfer transactions into a deposit.");
            }

            if (original.IsReconciled)
            {
                throw new InvalidOperationException("Cannot combine reconciled transactions. Unreconcile them first.");
            }

            if (original.IsVoided)
            {
                throw new InvalidOperationException("Cannot combine voided transactions.");
            }

            if (original.IsExcluded)
            {
                throw new InvalidOperationException("Cannot combine excluded transactions.");
            }
        }

        // The first original's account is the reference, and any other account id fails the
        // request.
        var accountId = originals[0].AccountId;
        if (originals.Any(t => t.AccountId != accountId))
        {
            throw new InvalidOperationException("All transactions must belong to the same account to combine them.");
        }

        // Zero amounts are rejected before the sign check, so Math.Sign below only ever sees 1 or
        // -1.
        if (originals.Any(t => t.Amount.Amount == 0m))
        {
            throw new InvalidOperationException("Cannot combine zero-amount transactions.");
        }

        // Example: amounts 100 and 250 pass, while 100 and -30 give signs 1 and -1 and are
        // rejected.
        var firstSign = Math.Sign(originals[0].Amount.Amount);
        if (originals.Any(t => Math.Sign(t.Amount.Amount) != firstSign))
        {
            throw new InvalidOperationException("Cannot combine transactions with mixed signs (deposits vs withdrawals).");
        }

        var account = await _accountRepository.GetByIdAsync(accountId, cancellationToken)
            ?? throw new NotFoundException("Account", accountId.Value);

        var currency = account.Currency;
        // The sum starts from zero in the account's currency: 100 + 250 gives 350, and -40 + -60
        // gives -100.
        var total = originals.Aggregate(Money.Zero(currency), (sum, t) => sum + t.Amount);
        // Only a positive total gets the Deposit code; a total of -100 gets no code.
        TransactionCode? code = total.IsPositive ? TransactionCode.Deposit : null;

        // The parent takes the command's date, payee and memo, not those of any original.
        var parent = Transaction.Create(accountId, command.DepositDate, total, command.PayeeName, code, command.Memo);

        // Each original becomes one split of the combined deposit
        var splitMap = new Dictionary<Guid, SplitId>(originals.Count);
        foreach (var original in originals)
        {
            var splitMemo = !string.IsNullOrWhiteSpace(original.Memo)
                ? original.Memo
                : "Combined from " + original.PayeeDisplayName;
            // Each split keeps its original's amount and category, so the splits add up to the
            // parent total; the memo falls back to the payee display name when the original's memo
            // is blank.
            var split = parent.AddSplit(original.Amount, original.CategoryId, splitMemo);
            // Maps each original's Guid to its new split for payment relinking; if an id appears
            // twice, the later split wins.
            splitMap[original.Id.Value] = split.Id;
        }

        await _unitOfWork.ExecuteInTransactionAsync(async ct =>
        {
            await _transactionRepository.AddAsync(parent, ct);
            // The parent is committed before any payment is pointed at it.
            await _unitOfWork.SaveChangesAsync(ct);

            // Move invoice payments from the originals to the new deposit
            var originalIds = originals.Select(t => t.Id).ToList();
            var payments = await _invoicePaymentRepository.GetByLinkedTransactionIdsAsync(originalIds, ct);
            foreach (var payment in payments)
            {
                // Payments with no linked transaction id are skipped and left as they are.
                var linkedId = payment.LinkedTransactionId?.Value;
                if (!linkedId.HasValue)
                {
                    continue;
                }

                payment.LinkToTransaction(parent.Id);
                // Every processed payment moves to the parent, and it is also linked to a split
                // when its old transaction id is a key in splitMap.
                if (splitMap.TryGetValue(linkedId.Value, out var splitId))
                {
                    payment.LinkToSplit(splitId);
                }

                await _invoicePaymentRepository.UpdateAsync(payment, ct);
            }

            // The extra commit is skipped when no payments were returned.
            if (payments.Count > 0)
            {
                await _unitOfWork.SaveChangesAsync(ct);
            }

            // Imported originals are excluded to avoid re-import; manual ones are deleted
            foreach (var original in originals)
            {
                // This runs only after the payments have been relinked to the parent.
                if (original.IsImported)
                {
                    original.MarkAsExcluded();
                    await _transactionRepository.UpdateAsync(original, ct);
                }
                else
                {
                    await _transactionRepository.DeleteAsync(original, ct);
                }
            }

            await _unitOfWork.SaveChangesAsync(ct);

            // The account is read again inside the transaction; if it comes back null, the balance
            // step is skipped without error.
            var refreshedAccount = await _accountRepository.GetByIdAsync(accountId, ct);
            if (refreshedAccount is not null)
            {
                await RecalculateAccountBalanceAsync(refreshedAccount, ct);
                await _unitOfWork.SaveChangesAsync(ct);
            }
        }, cancellationToken);

        // This line is reached only after ExecuteInTransactionAsync returns.
        _logger.LogInformation(
            "Combined {Count} transactions into deposit {ParentId} for account {AccountId}, total {Total}",
            originals.Count, parent.Id.Value, accountId.Value, total);

        return parent.Id.Value;
    }

    private async Task RecalculateAccountBalanceAsync(Account account, CancellationToken ct)
    {
        // The full DateOnly range covers every date, so this sums all of the account's
        // transactions.
        var transactionSum = await _transactionRepository.GetSumByAccountAndDateRangeAsync(
            account.Id, DateOnly.MinValue, DateOnly.MaxValue, ct);
        // Example: an opening balance of 1000 and a transaction sum of 350 give a new balance of
        // 1350 in the account's currency.
        var newBalance = new Money(account.OpeningBalance.Amount + transactionSum, account.Currency);
        account.UpdateBalance(newBalance);
    }
}
