namespace RenlaRa.Application.Accounts.Calculators;

using RenlaRa.Domain.Common;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Investments;
using Microsoft.Extensions.Logging;

/// <summary>
/// Calculator for investment accounts.
/// Balance is computed from Holdings (institution value, current value or cost basis), not from transactions.
/// </summary>
public class InvestmentAccountCalculator : IAccountBalanceCalculator
{
    private readonly IAccountRepository _accountRepository;
    private readonly IHoldingRepository _holdingRepository;
    private readonly IPriceHistoryRepository _priceHistoryRepository;
    private readonly ILogger<InvestmentAccountCalculator> _logger;

    public InvestmentAccountCalculator(
        IAccountRepository accountRepository,
        IHoldingRepository holdingRepository,
        IPriceHistoryRepository priceHistoryRepository,
        ILogger<InvestmentAccountCalculator> logger)
    {
        _accountRepository = accountRepository ?? throw new ArgumentNullException(nameof(accountRepository));
        _holdingRepository = holdingRepository ?? throw new ArgumentNullException(nameof(holdingRepository));
        _priceHistoryRepository = priceHistoryRepository ?? throw new ArgumentNullException(nameof(priceHistoryRepository));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public bool CanHandle(AccountType accountType) => accountType.IsInvestmentAccount();

    public int Priority => 10;

    /// <summary>
    /// Calculates investment account balance from holdings' current market value.
    /// Does NOT sum transactions - investment accounts derive balance from securities.
    /// </summary>
    public async Task<Money> CalculateBalanceAsync(AccountId accountId, CancellationToken ct = default)
    {
        var account = await _accountRepository.GetByIdAsync(accountId, ct);
        if (account is null)
        {
            _logger.LogWarning("Account {AccountId} not found for balance calculation", accountId.Value);
            // An unknown account yields zero in USD rather than throwing, whatever currency the
            // account would have used.
            return Money.Zero(Currency.USD);
        }

        // Sum current value of all holdings
        var holdings = await _holdingRepository.GetWithSecuritiesAsync(accountId, includeZeroShares: true, ct);
        
        // With no holdings the stored opening balance is returned unchanged, keeping manually
        // entered balances for accounts with no securities.
        if (!holdings.Any())
        {
            _logger.LogDebug("No holdings found for {AccountName}, using opening balance", account.Name);
            return account.OpeningBalance;
        }

        var totalValue = 0m;
        
        foreach (var holding in holdings)
        {
            // Use market value from institution if available, otherwise current value, otherwise cost basis
            var value = holding.InstitutionValue?.Amount ?? holding.CurrentValue?.Amount ?? holding.CostBasis.Amount;
            totalValue += value;
        }

        _logger.LogDebug(
            "Calculated investment balance for {AccountName}: {HoldingCount} holdings, Value={Value}",
            account.Name, holdings.Count, totalValue);

        // Amounts are summed as raw decimals and tagged with the account currency; holding
        // currencies are not converted here.
        return new Money(totalValue, account.Currency);
    }

    /// <summary>
    /// Calculates investment account balance as of a specific date using historical prices.
    /// Fetches the most recent price on or before the given date for each security.
    /// </summary>
    public async Task<Money> CalculateBalanceAsOfDateAsync(
        AccountId accountId, 
        DateOnly asOfDate, 
        CancellationToken ct = default)
    {
        var account = await _accountRepository.GetByIdAsync(accountId, ct);
        if (account is null)
            return Money.Zero(Currency.USD);

        var holdings = await _holdingRepository.GetWithSecuritiesAsync(accountId, includeZeroShares: true, ct);
        
        if (!holdings.Any())
            return account.OpeningBalance;

        // For historical dates, we need to find the historical price for each security
        DateTime asOfDateTime = asOfDate.ToDateTime(TimeOnly.MaxValue);
        // asOfDate is widened to the last tick of that day, so a price stamped at any time on
        // asOfDate still counts as "on or before" it.
        var totalValue = 0m;
        
        foreach (var holding in holdings)
        {
            // Get price on or before the date
            var priceHistory = await _priceHistoryRepository.GetPriceOnDateAsync(holding.SecurityId, asOfDateTime, ct); 
            // A stored price values the holding as shares times close price; without one, the
            // holding adds the same amount the current-day calculation would use, so one total can
            // mix historical and current figures.
            if (priceHistory is not null)
                totalValue += holding.Shares * priceHistory.ClosePrice.Amount; 
            else 
            { 
                // Fallback to institution value, current value or cost basis
                var fallbackValue = holding.InstitutionValue?.Amount ?? holding.CurrentValue?.Amount ?? holding.CostBasis.Amount;
                totalValue += fallbackValue;
            } 
        } 
        
        _logger.LogDebug(
            "Calculated historical investment balance for {AccountName} as of {Date}: {HoldingCount} holdings, Value={Value}", 
            account.Name, asOfDate, holdings.Count, totalValue);
        
        return new Money(totalValue, account.Currency);
    }

    /// <summary>
    /// Gets detailed breakdown of investment account calculation.
    /// </summary>
    public async Task<BalanceCalculationResult> GetCalculationDetailAsync(
        AccountId accountId, 
        CancellationToken ct = default)
    {
        var account = await _accountRepository.GetByIdAsync(accountId, ct);
        if (account is null)
            return BalanceCalculationResult.Simple(Money.Zero(Currency.USD));

        var holdings = await _holdingRepository.GetWithSecuritiesAsync(accountId, includeZeroShares: true, ct);
        
        if (!holdings.Any())
        {
            // IsManualBalance marks that the result is the opening balance, not a sum over
            // holdings.
            return BalanceCalculationResult.Simple(
                account.OpeningBalance,
                new Dictionary<string, object>
                {
                    ["HoldingsCount"] = 0,
                    ["IsManualBalance"] = true
                });
        }

        var totalCostBasis = 0m;
        var totalMarketValue = 0m;
        var totalVestedValue = 0m;
        
        foreach (var holding in holdings)
        {
            totalCostBasis += holding.CostBasis.Amount;
            var marketValue = holding.InstitutionValue?.Amount ?? holding.CurrentValue?.Amount ?? holding.CostBasis.Amount;
            totalMarketValue += marketValue;
            
            // Vested value (for RSU accounts)
            if (holding.VestedValue != null)
                totalVestedValue += holding.VestedValue.Amount;
            else
                totalVestedValue += marketValue; // Fully vested for non-RSU
        }

        var gainLoss = totalMarketValue - totalCostBasis;
        // A zero cost basis reports 0% instead of dividing by zero. Example: cost 800, market 1000
        // gives gain 200 and 25%.
        var gainLossPercent = totalCostBasis != 0 
            ? (gainLoss / totalCostBasis) * 100 
            : 0m;

        var metrics = new Dictionary<string, object>
        {
            ["HoldingsCount"] = holdings.Count,
            ["TotalCostBasis"] = totalCostBasis,
            ["TotalMarketValue"] = totalMarketValue,
            ["UnrealizedGainLoss"] = gainLoss,
            ["UnrealizedGainLossPercent"] = Math.Round(gainLossPercent, 2),
            ["VestedValue"] = totalVestedValue,
            ["IsManualBalance"] = false
        };

        // Transaction sum and count are zero because investment balances come from holdings;
        // CalculatedBalance is the market value, not opening balance plus transactions.
        return new BalanceCalculationResult(
            account.OpeningBalance,
            Money.Zero(account.Currency),
            new Money(totalMarketValue, account.Currency),
            0,
            metrics);
    }
}
