/*
 * Compares each manual holding's share count with the total quantity of its transactions for the
 * same account and security, and writes nothing. Holdings and transactions are loaded once,
 * optionally narrowed to one account, and the transactions are summed per pair. The holdings are
 * then walked: non-manual ones are only counted as skipped, and any manual holding whose shares
 * differ beyond a tiny tolerance is reported. Account names are fetched only for mismatched
 * holdings and cached per account.
 */
using MediatR;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Queries.VerifyHoldingConsistency;

/// <summary>
/// Handles consistency verification of manual holdings against their transaction history.
/// Read-only — does NOT modify any data.
/// </summary>
public class VerifyHoldingConsistencyQueryHandler : IRequestHandler<VerifyHoldingConsistencyQuery, HoldingConsistencyResultDto>
{
    private readonly IHoldingRepository _holdingRepository;
    private readonly IInvestmentTransactionRepository _transactionRepository;
    private readonly IAccountRepository _accountRepository;

    public VerifyHoldingConsistencyQueryHandler(
        IHoldingRepository holdingRepository,
        IInvestmentTransactionRepository transactionRepository,
        IAccountRepository accountRepository)
    {
        _holdingRepository = holdingRepository;
        _transactionRepository = transactionRepository;
        _accountRepository = accountRepository;
    }

    public async Task<HoldingConsistencyResultDto> Handle(VerifyHoldingConsistencyQuery request, CancellationToken cancellationToken)
    {
        // Null when no account filter was given; the same value narrows both loads below.
        var accountId = request.AccountId.HasValue ? new AccountId(request.AccountId.Value) : null;

        // Zero-share holdings are included so a manual holding brought down to zero is still
        // checked.
        var holdings = await _holdingRepository.GetWithSecuritiesAsync(accountId, includeZeroShares: true, cancellationToken);
        var transactions = await _transactionRepository.GetWithSecuritiesAsync(accountId, cancellationToken);

        // Keyed by raw account and security ids so holdings can find their transactions; each
        // entry keeps the running quantity total and how many transactions fed it.
        var transactionSums = new Dictionary<(Guid AccountId, Guid SecurityId), (decimal Sum, int Count)>();

        foreach (var tx in transactions)
        {
            if (tx.SecurityId is null) continue;
            // Transactions without a security, or whose type does not change quantity, never enter
            // the sums or the TransactionCount.
            if (!tx.Type.AffectsQuantity()) continue;

            var key = (tx.AccountId.Value, tx.SecurityId.Value);
            if (transactionSums.TryGetValue(key, out var existing))
                transactionSums[key] = (existing.Sum + tx.Quantity, existing.Count + 1);
            else
                transactionSums[key] = (tx.Quantity, 1);
        }

        var accountNames = new Dictionary<Guid, string>();
        var discrepancies = new List<HoldingDiscrepancyDto>();
        var syncedSkipped = 0;

        foreach (var holding in holdings)
        {
            if (!holding.IsManual)
            {
                syncedSkipped++;
                continue;
            }

            var key = (holding.AccountId.Value, holding.SecurityId.Value);
            // A manual holding with no matching transactions expects zero, so any nonzero Shares
            // is reported with a count of zero.
            var expectedShares = transactionSums.TryGetValue(key, out var sumInfo) ? sumInfo.Sum : 0m;
            var txnCount = transactionSums.TryGetValue(key, out var countInfo) ? countInfo.Count : 0;
            // Example: Shares 10 against transactions of 5 and 3 gives expected 8, difference 2
            // and TransactionCount 2, which is reported. Transactions for a pair with no holding
            // are never reported, since only holdings are walked.
            var difference = holding.Shares - expectedShares;

            // Use a small epsilon for rounding
            if (Math.Abs(difference) > 0.00000001m)
            {
                // Looked up once per account, and only for accounts with a discrepancy; a missing
                // account is recorded as "Unknown".
                if (!accountNames.TryGetValue(holding.AccountId.Value, out var accountName))
                {
                    var account = await _accountRepository.GetByIdAsync(holding.AccountId, cancellationToken);
                    accountName = account?.Name ?? "Unknown";
                    accountNames[holding.AccountId.Value] = accountName;
                }

                discrepancies.Add(new HoldingDiscrepancyDto
                {
                    HoldingId = holding.Id.Value,
                    AccountName = accountName,
                    Symbol = holding.Security?.Symbol ?? "???",
                    SecurityName = holding.Security?.Name ?? "Unknown",
                    HoldingShares = holding.Shares,
                    ExpectedSharesFromTransactions = expectedShares,
                    Difference = difference,
                    TransactionCount = txnCount
                });
            }
        }

        // Equals the number of manual holdings, since every other holding went into syncedSkipped.
        var checkedCount = holdings.Count - syncedSkipped;

        return new HoldingConsistencyResultDto
        {
            TotalHoldingsChecked = checkedCount,
            ConsistentCount = checkedCount - discrepancies.Count,
            InconsistentCount = discrepancies.Count,
            SyncedHoldingsSkipped = syncedSkipped,
            Discrepancies = discrepancies
        };
    }
}
