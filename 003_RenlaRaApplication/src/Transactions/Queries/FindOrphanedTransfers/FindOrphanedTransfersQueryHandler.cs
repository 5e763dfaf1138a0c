/*
 * Finds transfers whose pairing is broken among the loaded transactions and returns one record per
 * flagged transaction. Candidates are those with a pair id or the transfer code. Each is checked
 * against a lookup of the whole loaded set, and account names for flagged rows are fetched through
 * the account repository and cached.
 */
using MediatR;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Transactions.Queries.FindOrphanedTransfers;

public class FindOrphanedTransfersQueryHandler : IRequestHandler<FindOrphanedTransfersQuery, IReadOnlyList<OrphanedTransferDto>>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly IAccountRepository _accountRepository;

    public FindOrphanedTransfersQueryHandler(
        ITransactionRepository transactionRepository,
        IAccountRepository accountRepository)
    {
        _transactionRepository = transactionRepository;
        _accountRepository = accountRepository;
    }

    public async Task<IReadOnlyList<OrphanedTransferDto>> Handle(FindOrphanedTransfersQuery request, CancellationToken cancellationToken)
    {
        // Every later lookup works only on this loaded set, so a pair that exists but is not
        // returned here is reported as PairMissing.
        var allTransactions = await _transactionRepository.GetAllAsync(50_000, false, cancellationToken);

        // Only consider transactions that claim to be transfers
        var transfers = allTransactions
            .Where(t => t.TransferPairId != null || t.TransactionCode == TransactionCode.Transfer)
            .ToList();

        // Returning early skips building the lookup when nothing claims to be a transfer.
        if (transfers.Count == 0)
            return Array.Empty<OrphanedTransferDto>();

        // Build O(1) lookup dictionary from the full loaded set — no additional queries needed
        var allTransactionIds = allTransactions.ToDictionary(t => t.Id);

        // Caches account names so each distinct account is fetched at most once, even when it
        // holds many flagged transfers.
        var accountNames = new Dictionary<AccountId, string>();
        var orphaned = new List<OrphanedTransferDto>();

        foreach (var transaction in transfers)
        {
            OrphanedTransferProblem? problem = null;
            var pairId = transaction.TransferPairId;

            // The checks run in order and the first match decides the single problem reported. For
            // example, a pair that is both void and not linked back is reported only as
            // PairExcluded.
            if (pairId is null)
            {
                problem = OrphanedTransferProblem.OrphanedCode;
            }
            else if (!allTransactionIds.TryGetValue(pairId, out var pairTxn))
            {
                problem = OrphanedTransferProblem.PairMissing;
            }
            else if (pairTxn.Status == TransactionStatus.Void || pairTxn.Status == TransactionStatus.Excluded)
            {
                problem = OrphanedTransferProblem.PairExcluded;
            }
            else if (pairTxn.TransferPairId is null || pairTxn.TransferPairId != transaction.Id)
            {
                // Catches one-sided links: if A points to B but B points to C or to nothing, A is
                // flagged here.
                problem = OrphanedTransferProblem.PairNotLinkedBack;
            }

            if (problem is not null)
            {
                if (!accountNames.TryGetValue(transaction.AccountId, out var accountName))
                {
                    var account = await _accountRepository.GetByIdAsync(transaction.AccountId, cancellationToken);
                    // A missing account is cached as "Unknown" as well, so it is not looked up
                    // again.
                    accountName = account?.Name ?? "Unknown";
                    accountNames[transaction.AccountId] = accountName;
                }

                orphaned.Add(new OrphanedTransferDto
                {
                    TransactionId = transaction.Id.Value,
                    AccountName = accountName,
                    Date = transaction.Date,
                    Payee = transaction.PayeeDisplayName,
                    Amount = transaction.Amount.Amount,
                    TransferPairId = pairId?.Value,
                    Problem = problem.Value
                });
            }
        }

        return orphaned;
    }
}
