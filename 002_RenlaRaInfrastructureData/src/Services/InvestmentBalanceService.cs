using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Investments.Services;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Infrastructure.Data.Services;

/// <summary>
/// Balances come from holdings with Shares above zero; accounts that are missing or not investment
/// accounts are never written to.
/// </summary>
public class InvestmentBalanceService : IInvestmentBalanceService
{
    private readonly RenlaRaDbContext _context;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<InvestmentBalanceService> _logger;

    public InvestmentBalanceService(
        RenlaRaDbContext context,
        IUnitOfWork unitOfWork,
        ILogger<InvestmentBalanceService> logger)
    {
        _context = context;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    /// <summary>
    /// Calculate the current balance for an investment account based on holdings
    /// </summary>
    public async Task<decimal> CalculateBalanceAsync(AccountId accountId, CancellationToken cancellationToken = default)
    {
        _logger.LogDebug("Calculating investment balance for account {AccountId}", accountId.Value);

        // Load all holdings once with eager loading of Security to avoid N+1 queries.
        var holdings = await _context.Holdings
            .Include(h => h.Security)
            .Where(h => h.AccountId == accountId && h.Shares > 0)
            .AsNoTracking()
            .ToListAsync(cancellationToken);

        // Sum institution values, falling back to CurrentValue or CostBasis
        // for holdings without price data.
        decimal totalValue = 0;

        // An account with no qualifying holdings totals zero, and that zero is what gets stored as
        // its balance.
        foreach (var holding in holdings)
        {
            // Per holding, the first non-null of InstitutionValue, CurrentValue, CostBasis wins:
            // institution 120, current 110, cost 100 adds 120; with only cost 100 it adds 100.
            var value = holding.InstitutionValue?.Amount
                        ?? holding.CurrentValue?.Amount
                        ?? holding.CostBasis.Amount;
            totalValue += value;
        }

        _logger.LogDebug(
            "Investment account {AccountId} total value: {Value:C}",
            accountId.Value,
            totalValue);

        return totalValue;
    }

    /// <summary>
    /// Recalculate and save the current balance for an investment account
    /// </summary>
    public async Task<decimal> RecalculateAndSaveBalanceAsync(AccountId accountId, CancellationToken cancellationToken = default)
    {
        // A missing account returns 0 without logging, the same value as an account whose holdings
        // total zero.
        var account = await _context.Accounts.FirstOrDefaultAsync(a => a.Id == accountId, cancellationToken);
        if (account is null)
            return 0;

        // Only update investment accounts
        if (!account.AccountType.IsInvestmentAccount())
        {
            _logger.LogWarning("Account {AccountId} is not an investment account", accountId.Value);
            // A non-investment account gets its stored balance back unchanged, so the return value
            // alone does not show whether anything was recalculated.
            return account.CurrentBalance.Amount;
        }

        // Calculate new balance
        var newBalance = await CalculateBalanceAsync(accountId, cancellationToken);

        _logger.LogInformation(
            "Updating investment balance for {AccountName}: {OldBalance:C} -> {NewBalance:C}",
            account.Name,
            account.CurrentBalance.Amount,
            newBalance);

        // Update account balance
        var money = new Money(newBalance, account.Currency);
        account.UpdateBalance(money);

        // Saved immediately, so each call is its own unit of work.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return newBalance;
    }

    /// <summary>
    /// Recalculate balances for all investment accounts
    /// </summary>
    public async Task<int> RecalculateAllBalancesAsync(CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Recalculating all investment account balances");

        // Get all investment accounts (exclude soft-deleted accounts).
        // AccountType is a C#-only extension method (IsInvestmentAccount) and cannot be
        // translated to SQL, so the type filter is done in memory after the Archived filter.
        var accounts = (await _context.Accounts
            .Where(a => a.Status != Domain.Accounts.AccountStatus.Archived)
            .ToListAsync(cancellationToken))
            .Where(a => a.AccountType.IsInvestmentAccount())
            .ToList();

        int updatedCount = 0;

        foreach (var account in accounts)
        {
            // Captured before UpdateBalance so the comparison below uses the stored value.
            var oldBalance = account.CurrentBalance.Amount;
            var newBalance = await CalculateBalanceAsync(account.Id, cancellationToken);

            // Exact decimal comparison; only accounts whose stored and calculated values differ
            // are updated and counted.
            if (newBalance != oldBalance)
            {
                _logger.LogInformation(
                    "Investment balance mismatch for {AccountName}: stored={Stored:C}, calculated={Calculated:C}",
                    account.Name,
                    account.CurrentBalance.Amount,
                    newBalance);

                var money = new Money(newBalance, account.Currency);
                account.UpdateBalance(money);
                updatedCount++;
            }
        }

        // One save covers every changed account; if nothing changed, no save is issued.
        if (updatedCount > 0)
        {
            await _unitOfWork.SaveChangesAsync(cancellationToken);
        }

        _logger.LogInformation("Recalculated balances for {Count} investment accounts", updatedCount);

        // Counts changed accounts, not accounts examined.
        return updatedCount;
    }

    /// <summary>
    /// Get the total cost basis for an investment account
    /// </summary>
    public async Task<decimal> GetTotalCostBasisAsync(AccountId accountId, CancellationToken cancellationToken = default)
    {
        // Always sums CostBasis, even where institution or current values exist, so this can
        // differ from the market value for the same holdings.
        return await _context.Holdings
            .Where(h => h.AccountId == accountId && h.Shares > 0)
            .SumAsync(h => h.CostBasis.Amount, cancellationToken);
    }

    /// <summary>
    /// Get the total market value for an investment account
    /// </summary>
    public async Task<decimal> GetTotalMarketValueAsync(AccountId accountId, CancellationToken cancellationToken = default)
    {
        // Shares the fallback rules of CalculateBalanceAsync, so holdings without prices count at
        // their cost basis here too.
        return await CalculateBalanceAsync(accountId, cancellationToken);
    }
}
