/*
 * Computes account balances as the opening balance plus the sum of transactions whose status is
 * Pending, Cleared or Reconciled, using the EF Core context for queries and the unit of work for
 * saving. Investment accounts follow a separate path: when an IInvestmentBalanceService is
 * supplied, single-account calculation and recalculation are handed to it, and otherwise the
 * stored CurrentBalance is used. Some methods only read, using no-tracking queries. The
 * recalculation methods load tracked accounts, call UpdateBalance, and then save through the unit
 * of work. The bulk methods return dictionaries keyed by the account's Guid and exclude closed
 * accounts.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Accounts.Services;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Investments.Services;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Infrastructure.Data.Services;

/// <summary>
/// Service for calculating account balances from opening balance + transactions
/// This ensures balances are always accurate even if UpdateBalance wasn't called properly
/// </summary>
public class AccountBalanceService : IAccountBalanceService
{
    private readonly RenlaRaDbContext _context;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<AccountBalanceService> _logger;
    /// <summary>
    /// Optional dependency. When it is null, no method recalculates investment accounts from
    /// holdings, and every investment branch falls back to the stored CurrentBalance.
    /// </summary>
    private readonly IInvestmentBalanceService? _investmentBalanceService;

    /// <summary>
    /// The investment service parameter defaults to null, so the service can be built without one.
    /// </summary>
    public AccountBalanceService(
        RenlaRaDbContext context,
        IUnitOfWork unitOfWork,
        ILogger<AccountBalanceService> logger,
        IInvestmentBalanceService? investmentBalanceService = null)
    {
        _context = context;
        _unitOfWork = unitOfWork;
        _logger = logger;
        _investmentBalanceService = investmentBalanceService;
    }

    /// <summary>
    /// Gets the calculated balance for an account from opening balance + all transactions
    /// Includes Pending (0), Cleared (1), and Reconciled (2) transactions
    /// For investment accounts, uses holdings to calculate balance
    /// </summary>
    public async Task<decimal> CalculateBalanceAsync(AccountId accountId, CancellationToken cancellationToken = default)
    {
        // Reads use AsNoTracking, so nothing loaded here is changed or saved.
        _logger.LogDebug("Calculating balance for account {AccountId}", accountId.Value);

        // Get the account
        var account = await _context.Accounts
            .AsNoTracking()
            .FirstOrDefaultAsync(a => a.Id == accountId, cancellationToken);

        if (account is null)
        {
            _logger.LogWarning("Account {AccountId} not found", accountId.Value);
            // A missing account returns 0m, which callers cannot tell apart from a real zero
            // balance.
            return 0m;
        }

        // For investment accounts, calculate from holdings
        if (account.AccountType.IsInvestmentAccount() && _investmentBalanceService is not null)
        {
            // The check needs both the investment account type and a non-null service; either
            // alone is not enough for this branch.
            _logger.LogDebug("Account {AccountId} is investment type, calculating from holdings", 
                accountId.Value);
            return await _investmentBalanceService.CalculateBalanceAsync(accountId, cancellationToken);
        }

        // Investment account without investment service - return stored balance
        if (account.AccountType.IsInvestmentAccount())
        {
            _logger.LogDebug("Account {AccountId} is investment type but no IInvestmentBalanceService available", 
                accountId.Value);
            // Without the holdings service, the stored balance is the only figure available for an
            // investment account, so it is returned unchanged.
            return account.CurrentBalance.Amount;
        }

        // Sum all transactions for this account that should be included in balance
        var transactionSum = await _context.Transactions
            .Where(t => t.AccountId == accountId &&
                       (t.Status == TransactionStatus.Pending ||
                        t.Status == TransactionStatus.Cleared ||
                        t.Status == TransactionStatus.Reconciled))
            .SumAsync(t => t.Amount.Amount, cancellationToken);

        // When no transactions match, the sum is zero and the result is the opening balance.
        // Example: an opening balance of 100 with transactions of +50 and -30 gives 120.
        var calculatedBalance = account.OpeningBalance.Amount + transactionSum;

        _logger.LogDebug("Account {AccountName}: Opening={Opening:C}, TxnSum={TxnSum:C}, Calculated={Calculated:C}, Stored={Stored:C}",
            account.Name,
            account.OpeningBalance.Amount,
            transactionSum,
            calculatedBalance,
            account.CurrentBalance.Amount);

        // The stored CurrentBalance appears only in the debug log; this method never compares it
        // against the calculated value or writes it back.
        return calculatedBalance;
    }

    /// <summary>
    /// Recalculates and updates the stored balance for an account
    /// Should be called after any transaction changes
    /// </summary>
    public async Task<decimal> RecalculateAndSaveBalanceAsync(AccountId accountId, CancellationToken cancellationToken = default)
    {
        // This query is tracked (no AsNoTracking), so UpdateBalance changes the entity the unit of
        // work will save.
        var account = await _context.Accounts
            .FirstOrDefaultAsync(a => a.Id == accountId, cancellationToken);

        if (account is null)
        {
            // A missing account returns 0m without saving anything.
            return 0m;
        }

        decimal calculatedBalance;

        // For investment accounts, use holdings-based calculation
        if (account.AccountType.IsInvestmentAccount() && _investmentBalanceService is not null)
        {
            // The investment service does its own recalculation, and its return value is passed
            // straight back; this method makes no SaveChanges call on that path.
            calculatedBalance = await _investmentBalanceService.RecalculateAndSaveBalanceAsync(
                accountId, cancellationToken);
        }
        else if (account.AccountType.IsInvestmentAccount())
        {
            // Investment account but no service available - return existing balance
            calculatedBalance = account.CurrentBalance.Amount;
        }
        else
        {
            // Non-investment account - use transactions
            var transactionSum = await _context.Transactions
                .Where(t => t.AccountId == accountId &&
                           (t.Status == TransactionStatus.Pending ||
                            t.Status == TransactionStatus.Cleared ||
                            t.Status == TransactionStatus.Reconciled))
                .SumAsync(t => t.Amount.Amount, cancellationToken);

            // Same formula and status filter as CalculateBalanceAsync, so the two methods agree
            // for non-investment accounts.
            calculatedBalance = account.OpeningBalance.Amount + transactionSum;
            // The new Money takes the account's own Currency, so updating the balance keeps the
            // currency the account already has.
            var newBalance = new Money(calculatedBalance, account.Currency);

            _logger.LogInformation("Updating balance for {AccountName}: {OldBalance:C} -> {NewBalance:C}",
                account.Name,
                account.CurrentBalance.Amount,
                calculatedBalance);

            account.UpdateBalance(newBalance);
            // The save runs even when the calculated balance equals the stored one.
            await _unitOfWork.SaveChangesAsync(cancellationToken);
        }

        return calculatedBalance;
    }

    /// <summary>
    /// Recalculates balances for all accounts and saves them
    /// Use this to fix data inconsistencies
    /// </summary>
    public async Task<int> RecalculateAllBalancesAsync(CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Recalculating all account balances");

        // Tracked load of every non-closed account; the balances changed in the loop are saved
        // together at the end.
        var accounts = await _context.Accounts
            .Where(a => a.Status != AccountStatus.Closed)
            .ToListAsync(cancellationToken);

        int updatedCount = 0;

        // First, handle investment accounts using holdings-based calculation
        if (_investmentBalanceService is not null)
        {
            // The investment service's count is added first. This means updatedCount can be above
            // zero, and the save below can run, even when no non-investment account changed.
            var investmentUpdated = await _investmentBalanceService.RecalculateAllBalancesAsync(cancellationToken);
            updatedCount += investmentUpdated;
        }

        // Then, handle non-investment accounts using transaction-based calculation
        foreach (var account in accounts)
        {
            // Skip investment accounts - they're handled by IInvestmentBalanceService
            if (account.AccountType.IsInvestmentAccount())
                continue;

            // Calculate from transactions
            var transactionSum = await _context.Transactions
                .Where(t => t.AccountId == account.Id &&
                           (t.Status == TransactionStatus.Pending ||
                            t.Status == TransactionStatus.Cleared ||
                            t.Status == TransactionStatus.Reconciled))
                .SumAsync(t => t.Amount.Amount, cancellationToken);

            var calculatedBalance = account.OpeningBalance.Amount + transactionSum;

            // Only mismatched accounts are updated and counted. Example: stored 500 and calculated
            // 480 leads to an update and a count of 1; stored and calculated both 480 leads to
            // neither.
            if (calculatedBalance != account.CurrentBalance.Amount)
            {
                _logger.LogInformation("Balance mismatch for {AccountName}: stored={Stored:C}, calculated={Calculated:C}",
                    account.Name, account.CurrentBalance.Amount, calculatedBalance);

                var newBalance = new Money(calculatedBalance, account.Currency);
                account.UpdateBalance(newBalance);
                updatedCount++;
            }
        }

        if (updatedCount > 0)
        {
            // One SaveChanges covers every UpdateBalance made in the loop.
            await _unitOfWork.SaveChangesAsync(cancellationToken);
        }

        _logger.LogInformation("Recalculated balances for {Count} accounts", updatedCount);
        return updatedCount;
    }

    /// <summary>
    /// Gets the account with its calculated balance
    /// </summary>
    public async Task<AccountBalanceResult?> GetAccountWithCalculatedBalanceAsync(AccountId accountId, CancellationToken cancellationToken = default)
    {
        // Unlike the other single-account methods, this one checks no account type: every account,
        // investment ones included, gets opening balance plus transaction sum.
        var account = await _context.Accounts
            .AsNoTracking()
            .FirstOrDefaultAsync(a => a.Id == accountId, cancellationToken);

        if (account is null)
            return null;

        // Get transaction count and sum using a single grouped query
        var transactionStats = await _context.Transactions
            .Where(t => t.AccountId == accountId &&
                       (t.Status == TransactionStatus.Pending ||
                        t.Status == TransactionStatus.Cleared ||
                        t.Status == TransactionStatus.Reconciled))
            .GroupBy(t => 1)
            .Select(g => new { Sum = g.Sum(t => t.Amount.Amount), Count = g.Count() })
            .FirstOrDefaultAsync(cancellationToken);

        // With no matching transactions there is no group and transactionStats is null, so both
        // the sum and the count fall back to zero.
        var transactionSum = transactionStats?.Sum ?? 0m;
        var transactionCount = transactionStats?.Count ?? 0;
        
        var calculatedBalance = account.OpeningBalance.Amount + transactionSum;

        return new AccountBalanceResult(
            account.Id.Value,
            account.Name,
            account.OpeningBalance.Amount,
            transactionSum,
            calculatedBalance,
            transactionCount);
    }

    /// <summary>
    /// Calculates balance for an account as of a specific date
    /// </summary>
    public async Task<decimal> CalculateBalanceAsOfDateAsync(AccountId accountId, DateOnly asOfDate, CancellationToken cancellationToken = default)
    {
        var account = await _context.Accounts
            .AsNoTracking()
            .FirstOrDefaultAsync(a => a.Id == accountId, cancellationToken);

        // A missing account gives 0m.
        if (account is null)
            return 0m;

        // For investment accounts, return current balance (simplified)
        if (account.AccountType.IsInvestmentAccount())
            return account.CurrentBalance.Amount;

        var transactionSum = await _context.Transactions
            .Where(t => t.AccountId == accountId &&
                       t.Date <= asOfDate &&
                       (t.Status == TransactionStatus.Pending ||
                        t.Status == TransactionStatus.Cleared ||
                        t.Status == TransactionStatus.Reconciled))
            .SumAsync(t => t.Amount.Amount, cancellationToken);

        return account.OpeningBalance.Amount + transactionSum;
    }

    /// <summary>
    /// Calculates balances for all accounts as of a specific date
    /// This calculates from transactions only, NOT from stored CurrentBalance
    /// </summary>
    public async Task<IReadOnlyDictionary<Guid, AccountBalanceAsOfDateResult>> CalculateAllBalancesAsOfDateAsync(
        DateOnly asOfDate, CancellationToken cancellationToken = default)
    {
        // A no-tracking load of non-closed accounts, followed by one sum query per non-investment
        // account in the loop.
        var accounts = await _context.Accounts
            .AsNoTracking()
            .Where(a => a.Status != AccountStatus.Closed)
            .ToListAsync(cancellationToken);

        var result = new Dictionary<Guid, AccountBalanceAsOfDateResult>();

        foreach (var account in accounts)
        {
            decimal closingBalance;
            
            // For investment accounts, use current balance
            if (account.AccountType.IsInvestmentAccount())
            {
                // Current balance minus opening balance is stored here so that adding the opening
                // balance back gives the current balance. Example: an opening balance of 1000 and
                // a current balance of 1250 store 250 here, and the as-of-date balance becomes
                // 1250.
                closingBalance = account.CurrentBalance.Amount - account.OpeningBalance.Amount;
            }
            else
            {
                var transactionSum = await _context.Transactions
                    .Where(t => t.AccountId == account.Id &&
                               t.Date <= asOfDate &&
                               (t.Status == TransactionStatus.Pending ||
                                t.Status == TransactionStatus.Cleared ||
                                t.Status == TransactionStatus.Reconciled))
                    .SumAsync(t => t.Amount.Amount, cancellationToken);
                // For non-investment accounts the movement is the sum of matching transactions up
                // to and including asOfDate.
                closingBalance = transactionSum;
            }
            
            var openingBalance = account.OpeningBalance.Amount;
            var closingBalanceAsOfDate = openingBalance + closingBalance;

            // Keys come from the account Guid, and AccountType and FinancialClass are returned as
            // their ToString() text.
            result[account.Id.Value] = new AccountBalanceAsOfDateResult(
                account.Id.Value,
                account.Name,
                account.AccountType.ToString(),
                account.FinancialClass.ToString(),
                openingBalance,
                closingBalance,
                closingBalanceAsOfDate);
        }

        return result;
    }

    /// <summary>
    /// Calculates balances for all accounts in bulk (for net worth calculation)
    /// </summary>
    public async Task<IReadOnlyDictionary<Guid, decimal>> CalculateAllBalancesAsync(CancellationToken cancellationToken = default)
    {
        // Projects only the fields the loop needs, so no full account entities are loaded.
        var accounts = await _context.Accounts
            .AsNoTracking()
            .Where(a => a.Status != AccountStatus.Closed)
            .Select(a => new
            {
                Id = a.Id.Value,
                OpeningBalance = a.OpeningBalance.Amount,
                a.AccountType,
                CurrentBalance = a.CurrentBalance.Amount
            })
            .ToListAsync(cancellationToken);

        // Calculate transaction sums in bulk
        var sums = await _context.Transactions
            .Where(t => t.Status == TransactionStatus.Pending ||
                       t.Status == TransactionStatus.Cleared ||
                       t.Status == TransactionStatus.Reconciled)
            .GroupBy(t => t.AccountId)
            .Select(g => new { AccountId = g.Key.Value, Sum = g.Sum(t => t.Amount.Amount) })
            .ToDictionaryAsync(x => x.AccountId, x => x.Sum, cancellationToken);

        // Combine opening balance with transaction sum
        var result = new Dictionary<Guid, decimal>(accounts.Count);
        foreach (var account in accounts)
        {
            if (account.AccountType.IsInvestmentAccount())
            {
                // Investment accounts use the stored CurrentBalance; the holdings service is not
                // consulted in bulk.
                result[account.Id] = account.CurrentBalance;
            }
            else
            {
                // When an account has no transactions, TryGetValue leaves txnSum at 0, so the
                // result is just the opening balance.
                sums.TryGetValue(account.Id, out var txnSum);
                result[account.Id] = account.OpeningBalance + txnSum;
            }
        }

        // Two queries in total: one for accounts and one for the grouped sums.
        return result;
    }

    /// <summary>
    /// Calculates reconciled balances for all accounts in bulk.
    /// Uses only opening balance + reconciled transactions.
    /// For investment accounts, uses the stored current balance.
    /// </summary>
    public async Task<IReadOnlyDictionary<Guid, decimal>> CalculateAllReconciledBalancesAsync(CancellationToken cancellationToken = default)
    {
        var accounts = await _context.Accounts
            .AsNoTracking()
            .Where(a => a.Status != AccountStatus.Closed)
            .Select(a => new
            {
                Id = a.Id.Value,
                OpeningBalance = a.OpeningBalance.Amount,
                a.AccountType,
                CurrentBalance = a.CurrentBalance.Amount
            })
            .ToListAsync(cancellationToken);

        // Only Reconciled transactions are counted, so Pending and Cleared amounts are left out of
        // this figure.
        var sums = await _context.Transactions
            .Where(t => t.Status == TransactionStatus.Reconciled)
            .GroupBy(t => t.AccountId)
            .Select(g => new { AccountId = g.Key.Value, Sum = g.Sum(t => t.Amount.Amount) })
            .ToDictionaryAsync(x => x.AccountId, x => x.Sum, cancellationToken);

        var result = new Dictionary<Guid, decimal>(accounts.Count);
        foreach (var account in accounts)
        {
            if (account.AccountType.IsInvestmentAccount())
            {
                // Investment accounts again take the stored CurrentBalance, which is not limited
                // to reconciled activity.
                result[account.Id] = account.CurrentBalance;
            }
            else
            {
                // An account with no reconciled transactions gets 0 from TryGetValue and reports
                // its opening balance.
                sums.TryGetValue(account.Id, out var reconciledTxnSum);
                result[account.Id] = account.OpeningBalance + reconciledTxnSum;
            }
        }

        // The keys are the non-closed account Guids, the same set CalculateAllBalancesAsync
        // returns.
        return result;
    }
}
