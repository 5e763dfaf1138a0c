/*
 * Excludes a bank transaction by its Guid, first looked up as a pending bank-imported item and, if
 * none exists, as an ordinary transaction. A pending item is excluded only when it allows it, and
 * an ordinary transaction only while in Pending status. For an ordinary transaction the handler
 * breaks any transfer pairing, possibly re-pairing the old partner with the transaction it was
 * matched to. It then copies the bank's external ID onto the matched transaction, and finally
 * soft-excludes imported rows or deletes manual ones and recomputes the account balance. Each
 * refused or missing case returns false instead of throwing.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Banking.Commands;

public class ExcludePendingTransactionCommandHandler : IRequestHandler<ExcludePendingTransactionCommand, bool>
{
  private readonly IPendingBankTransactionRepository _pendingRepository;
  private readonly ITransactionRepository _transactionRepository;
  private readonly IAccountRepository _accountRepository;
  private readonly IUnitOfWork _unitOfWork;
  private readonly ILogger<ExcludePendingTransactionCommandHandler> _logger;

  public ExcludePendingTransactionCommandHandler(
      IPendingBankTransactionRepository pendingRepository,
      ITransactionRepository transactionRepository,
      IAccountRepository accountRepository,
      IUnitOfWork unitOfWork,
      ILogger<ExcludePendingTransactionCommandHandler> logger)
  {
    _pendingRepository = pendingRepository;
    _transactionRepository = transactionRepository;
    _accountRepository = accountRepository;
    _unitOfWork = unitOfWork;
    _logger = logger;
  }

  public async Task<bool> Handle(ExcludePendingTransactionCommand request, CancellationToken cancellationToken)
  {
    // Try PendingBankTransaction table first (bank-imported pending items)
    var pendingId = new PendingBankTransactionId(request.PendingTransactionId);
    // The same request Guid is tried against both tables; a hit here ends the handler, so the
    // Transaction table is never consulted for that ID.
    var pendingEntity = await _pendingRepository.GetByIdAsync(pendingId, cancellationToken);

    if (pendingEntity != null)
    {
      if (!pendingEntity.CanExclude)
      {
        _logger.LogWarning("PendingBankTransaction {Id} cannot be excluded (CanExclude=false)", request.PendingTransactionId);
        return false;
      }

      pendingEntity.Exclude();
      await _pendingRepository.UpdateAsync(pendingEntity, cancellationToken);
      await _unitOfWork.SaveChangesAsync(cancellationToken);

      _logger.LogInformation("Excluded PendingBankTransaction {Id}", request.PendingTransactionId);
      return true;
    }

    // Fallback: Transaction table
    var txId = new TransactionId(request.PendingTransactionId);
    var transaction = await _transactionRepository.GetByIdAsync(txId, cancellationToken);

    if (transaction == null)
    {
      _logger.LogWarning("Transaction {Id} not found in either PendingBankTransaction or Transaction tables", request.PendingTransactionId);
      return false;
    }

    // Any status other than Pending, Excluded included, returns false with nothing changed.
    if (transaction.Status != TransactionStatus.Pending)
    {
      _logger.LogWarning("Transaction {Id} has Status={Status}, expected Pending. Cannot exclude.",
          request.PendingTransactionId, transaction.Status);
      return false;
    }

    // Break the transfer link of the excluded transaction. If it was matched to another
    // uncategorized, non-transfer transaction, the former pair is re-linked to that one;
    // otherwise the former pair is unlinked.
    if (transaction.TransferPairId != null)
    {
      var pair = await _transactionRepository.GetByIdAsync(transaction.TransferPairId, cancellationToken);

      bool relinked = false;
      if (transaction.MatchedToTransactionId != null)
      {
        var rematch = await _transactionRepository.GetByIdAsync(transaction.MatchedToTransactionId, cancellationToken);
        // The match target takes over the pair only if it is not Excluded or Unreviewed, not
        // already a transfer and not categorized. Example: A↔B is a transfer and A was matched to
        // C, so excluding A leaves B↔C linked.
        if (rematch != null && pair != null
            && rematch.Status != TransactionStatus.Excluded
            && rematch.Status != TransactionStatus.Unreviewed
            && !rematch.IsTransfer
            && rematch.CategoryId == null)
        {
          pair.UnlinkTransfer();
          pair.LinkAsTransfer(rematch.Id);
          rematch.LinkAsTransfer(pair.Id);
          relinked = true;
          _logger.LogInformation("[Exclude] Re-linked transfer: {PairId} ↔ {MatchTargetId} (was paired with excluded {ExcludedId})",
              pair.Id.Value, rematch.Id.Value, transaction.Id.Value);
        }
      }

      if (!relinked)
      {
        // The pair is unlinked only while it still points back at the excluded transaction, so a
        // pair already linked elsewhere keeps its link.
        if (pair != null && pair.TransferPairId == transaction.Id)
        {
          pair.UnlinkTransfer();
        }
        _logger.LogWarning("[Exclude] Breaking transfer link: excluding {ExcludedId} (pair {PairId})",
            transaction.Id.Value, transaction.TransferPairId.Value);
      }

      // The excluded side is unlinked last, after the log above has read its TransferPairId. No
      // save happens in this block; the SaveChangesAsync in either deletion branch below comes
      // after these link changes.
      transaction.UnlinkTransfer();
    }

    // Carry forward the bank ID: stamp the ExternalTransactionId onto the matched transaction
    // so the sync won't re-import this bank transaction.
    var stampTargetId = request.MatchedTransactionId.HasValue
        ? new TransactionId(request.MatchedTransactionId.Value)
        : transaction.MatchedToTransactionId;

    // An explicit MatchedTransactionId in the request wins over the one stored on the transaction.
    // Stamping needs a bank-linked source and a target that has no external ID yet and is not
    // finalized, so an existing external ID is never overwritten.
    if (transaction.ExternalTransactionId != null
        && transaction.LinkedAccountId != null
        && stampTargetId != null)
    {
      var matched = await _transactionRepository.GetByIdAsync(stampTargetId, cancellationToken);
      if (matched != null && matched.ExternalTransactionId == null
          && !matched.Status.IsFinalized())
      {
        matched.SetBankSyncInfo(transaction.LinkedAccountId, transaction.ExternalTransactionId, null, false);
        _logger.LogInformation("[Exclude] Stamped ExternalId {ExtId} onto matched transaction {MatchId}",
            transaction.ExternalTransactionId, matched.Id.Value);
      }
    }

    // Imported: soft-delete (Status = Excluded). Manual: hard-delete and recalculate the account balance.
    if (transaction.IsImported)
    {
      transaction.ExcludeDownloadedTransaction();
      await _transactionRepository.UpdateAsync(transaction, cancellationToken);
      await _unitOfWork.SaveChangesAsync(cancellationToken);
      _logger.LogInformation("Soft-deleted (excluded) imported Transaction {Id}", request.PendingTransactionId);
    }
    else
    {
      var accountId = transaction.AccountId;

      await _transactionRepository.DeleteAsync(transaction, cancellationToken);
      await _unitOfWork.SaveChangesAsync(cancellationToken);

      var account = await _accountRepository.GetByIdAsync(accountId, cancellationToken);
      if (account != null)
      {
        // The sum is taken only after the delete has been saved, and the balance is rebuilt from
        // scratch as the opening balance plus the sum over every date. Example: opening 500 with
        // remaining transactions summing -120 gives 380.
        var totalStatusImpact = await _transactionRepository.GetSumByAccountAndDateRangeAsync(
            account.Id, DateOnly.MinValue, DateOnly.MaxValue, cancellationToken);
        var newBalance = new Money(account.OpeningBalance.Amount + totalStatusImpact, account.Currency);
        account.UpdateBalance(newBalance);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
      }
      _logger.LogInformation("Hard-deleted manual Transaction {Id}", request.PendingTransactionId);
    }

    return true;
  }
}
