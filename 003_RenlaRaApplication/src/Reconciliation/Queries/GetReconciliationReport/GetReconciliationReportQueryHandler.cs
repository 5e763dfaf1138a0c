/*
 * Builds a printable report from a stored reconciliation. It loads the reconciliation, its
 * account, each transaction listed in ReconciledTransactionIds together with its splits, and the
 * names of every category those transactions or splits reference. It then walks the transactions
 * once to build report lines and running deposit and withdrawal totals. The category dictionary is
 * filled first because both the line builder and GetCategoryDisplay read it, so it must be
 * complete before the transaction loop starts. An unknown reconciliation id yields null.
 */
using MediatR;
using RenlaRa.Application.Reconciliation.Models;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Reconciliation;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Reconciliation.Queries.GetReconciliationReport;

/// <summary>
/// Handler for GetReconciliationReportQuery.
/// </summary>
public class GetReconciliationReportQueryHandler
    : IRequestHandler<GetReconciliationReportQuery, ReconciliationReport?>
{
    private readonly IReconciliationRepository _reconciliationRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly ICategoryRepository _categoryRepository;

    public GetReconciliationReportQueryHandler(
        IReconciliationRepository reconciliationRepository,
        IAccountRepository accountRepository,
        ITransactionRepository transactionRepository,
        ICategoryRepository categoryRepository)
    {
        _reconciliationRepository = reconciliationRepository;
        _accountRepository = accountRepository;
        _transactionRepository = transactionRepository;
        _categoryRepository = categoryRepository;
    }

    public async Task<ReconciliationReport?> Handle(
        GetReconciliationReportQuery query,
        CancellationToken cancellationToken)
    {
        var reconciliationId = ReconciliationId.From(query.ReconciliationId);
        var reconciliation = await _reconciliationRepository.GetByIdAsync(reconciliationId, cancellationToken);

        if (reconciliation is null)
        {
            return null;
        }

        var account = await _accountRepository.GetByIdAsync(reconciliation.AccountId, cancellationToken);

        // Load all transactions that were included in this reconciliation
        var transactions = new List<Transaction>();
        // Transactions are fetched one at a time, and an id that no longer resolves is skipped, so
        // the report may list fewer lines than ReconciledTransactionIds holds.
        foreach (var txnIdValue in reconciliation.ReconciledTransactionIds)
        {
            var txnId = TransactionId.From(txnIdValue);
            var txn = await _transactionRepository.GetByIdWithSplitsAsync(txnId, cancellationToken);
            if (txn is not null)
            {
                transactions.Add(txn);
            }
        }

        // Pre-fetch category names
        var categoryIds = transactions
            .Where(t => t.CategoryId is not null)
            .Select(t => t.CategoryId!)
            .Concat(transactions
                .SelectMany(t => t.Splits)
                .Where(s => s.CategoryId is not null)
                .Select(s => s.CategoryId!))
            .Distinct()
            .ToList();

        // Categories that cannot be found get no entry, so lines that refer to them show a null
        // category instead of failing.
        var categoryLookup = new Dictionary<CategoryId, string>();
        foreach (var catId in categoryIds)
        {
            var cat = await _categoryRepository.GetByIdAsync(catId, cancellationToken);
            if (cat is not null)
            {
                categoryLookup[catId] = cat.Name;
            }
        }

        var reportTransactions = new List<ReportTransaction>();
        decimal totalDeposits = 0;
        decimal totalWithdrawals = 0;
        int depositCount = 0;
        int withdrawalCount = 0;

        foreach (var t in transactions)
        {
            var rt = new ReportTransaction
            {
                Id = t.Id.Value,
                Date = t.Date,
                Payee = t.PayeeDisplayName ?? "Unknown",
                Amount = t.Amount.Amount,
                CheckNumber = t.CheckNumber,
                Category = GetCategoryDisplay(t, categoryLookup),
                IsCleared = true // All transactions in a reconciliation are considered cleared/reconciled at time
            };

            if (t.IsSplit)
            {
                foreach (var split in t.Splits.OrderBy(s => s.DisplayOrder))
                {
                    rt.Splits.Add(new ReportSplitLine
                    {
                        Category = split.CategoryId is not null && categoryLookup.TryGetValue(split.CategoryId, out var scatName) ? scatName : null,
                        Memo = split.Memo,
                        Amount = split.Amount.Amount
                    });
                }
            }

            reportTransactions.Add(rt);

            // The sign decides the bucket: a positive amount is a deposit, and anything else,
            // including exactly zero, lands in the withdrawal branch and bumps its count.
            // Withdrawals are summed as absolute values, so TotalWithdrawals is positive.
            if (t.Amount.Amount > 0)
            {
                totalDeposits += t.Amount.Amount;
                depositCount++;
            }
            else
            {
                totalWithdrawals += Math.Abs(t.Amount.Amount);
                withdrawalCount++;
            }
        }

        // The cleared balance adds the signed sum of all lines to the opening balance. For
        // example, an opening balance of 1000 with lines of +200 and -50 gives a net of 150 and a
        // cleared balance of 1150, while the totals show 200 in deposits and 50 in withdrawals.
        var opening = reconciliation.OpeningBalance.Amount;
        var net = reportTransactions.Sum(t => t.Amount);
        var clearedBalance = opening + net;

        // CompletedAt falls back to the current local time when the reconciliation has no
        // completion time.
        return new ReconciliationReport
        {
            Title = "Reconciliation Report",
            AccountName = account?.Name ?? "Unknown Account",
            StatementDate = reconciliation.StatementDate,
            CompletedAt = reconciliation.CompletedAt ?? DateTime.Now,
            StatementBalance = reconciliation.StatementBalance.Amount,
            BeginningBalance = reconciliation.OpeningBalance.Amount,
            ClearedBalance = clearedBalance,
            TotalDeposits = totalDeposits,
            DepositCount = depositCount,
            TotalWithdrawals = totalWithdrawals,
            WithdrawalCount = withdrawalCount,
            ClearedTransactions = reportTransactions
        };
    }

    /// <summary>
    /// The checks run in order, so a split transaction shows "--Split--" even if it is also a
    /// transfer, and a transfer shows "[Transfer]" whatever its category. Null means there is no
    /// category or its id is missing from the lookup.
    /// </summary>
    private static string? GetCategoryDisplay(Transaction t, Dictionary<CategoryId, string> categoryLookup)
    {
        if (t.IsSplit) return "--Split--";
        if (t.IsTransfer) return "[Transfer]";
        if (t.CategoryId is not null && categoryLookup.TryGetValue(t.CategoryId, out var name)) return name;
        return null;
    }
}
