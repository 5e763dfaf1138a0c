/*
 * Counts an account's transactions that are awaiting review, matched or excluded, drawing on two
 * repositories. Handle first reads status counts from the pending bank-transaction repository. It
 * then loads the account's pending and downloaded ledger transactions, merges them by Id and
 * counts the ones that are not transfers. The for-review figure adds both sources together, while
 * the matched and excluded figures come from the pending repository alone.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Banking.Queries;

public class GetPendingTransactionCountsQueryHandler : IRequestHandler<GetPendingTransactionCountsQuery, PendingTransactionCountsDto>
{
    private readonly IPendingBankTransactionRepository _pendingRepository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly ILogger<GetPendingTransactionCountsQueryHandler> _logger;

    public GetPendingTransactionCountsQueryHandler(
        IPendingBankTransactionRepository pendingRepository,
        ITransactionRepository transactionRepository,
        ILogger<GetPendingTransactionCountsQueryHandler> logger)
    {
        _pendingRepository = pendingRepository;
        _transactionRepository = transactionRepository;
        _logger = logger;
    }

    public async Task<PendingTransactionCountsDto> Handle(GetPendingTransactionCountsQuery request, CancellationToken cancellationToken)
    {
        // The raw Guid from the query is wrapped in the domain AccountId type, which both
        // repositories take.
        var accountId = new AccountId(request.AccountId);

        // Get PendingBankTransaction counts by status
        var (pbtForReview, pbtMatched, pbtExcluded) = await _pendingRepository.GetStatusCountsAsync(accountId, cancellationToken);

        // Get Transaction counts (Pending and Downloaded are both "For Review")
        // Exclude transfers
        var pendingTxns = await _transactionRepository.GetPendingAsync(accountId, cancellationToken);
        var downloadedTxns = await _transactionRepository.GetDownloadedForAccountAsync(accountId, cancellationToken);
        // Transfers are dropped here only from ledger transactions; the pending-repository count
        // is taken as returned.
        // Downloaded transactions are Pending ones too, so each transaction is counted once.
        var txnForReview = pendingTxns.UnionBy(downloadedTxns, t => t.Id).Count(t => !t.IsTransfer);

        // For example, with pbtForReview = 3, pending {A, B} and downloaded {B, C}, where C is a
        // transfer, the union is {A, B, C}, so txnForReview = 2 and the total is 5.
        var totalForReview = pbtForReview + txnForReview;

        _logger.LogDebug(
            "[HideEmpty] PendingCounts for AccountId={AccountId}: PBT_ForReview={PbtForReview}, Txn_ForReview={TxnForReview}, Total={TotalForReview}, PBT_Matched={PbtMatched}, PBT_Excluded={PbtExcluded}",
            request.AccountId, pbtForReview, txnForReview, totalForReview, pbtMatched, pbtExcluded);

        // Matched and excluded ledger transactions are not counted, so only the first figure mixes
        // both sources.
        return new PendingTransactionCountsDto(totalForReview, pbtMatched, pbtExcluded);
    }
}
