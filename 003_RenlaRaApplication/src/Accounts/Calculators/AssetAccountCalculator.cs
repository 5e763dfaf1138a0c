/*
 * Values real estate, vehicle and other-asset accounts from the account record alone, with no
 * transaction lookups. Each public method first loads the account through the repository and
 * reports a zero USD amount when it is missing. CalculateBalanceAsync returns the type-specific
 * estimated value when it is above zero and otherwise the opening balance. The as-of-date method
 * delegates to it and so ignores the date. GetCalculationDetailAsync picks a current value in a
 * similar way, then passes it with a metrics dictionary to a static helper chosen by account type,
 * which adds display metrics.
 */
using Microsoft.Extensions.Logging;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Accounts.TypeData;
using RenlaRa.Domain.Common;

namespace RenlaRa.Application.Accounts.Calculators;

/// <summary>
/// Calculator for asset accounts (Real Estate, Vehicles, Other Assets).
/// These accounts don't have transactions - their value is updated directly.
/// </summary>
public class AssetAccountCalculator : IAccountBalanceCalculator
{
    /// <summary>
    /// The only data source here: no transaction repository is injected, so these balances never
    /// include transaction amounts.
    /// </summary>
    private readonly IAccountRepository _accountRepository;
    private readonly ILogger<AssetAccountCalculator> _logger;

    public AssetAccountCalculator(
        IAccountRepository accountRepository,
        ILogger<AssetAccountCalculator> logger)
    {
        // Both dependencies are checked at construction, so a missing registration fails there
        // rather than on the first calculation.
        _accountRepository = accountRepository ?? throw new ArgumentNullException(nameof(accountRepository));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc />
    public bool CanHandle(AccountType accountType) =>
        accountType is AccountType.RealEstate
                    or AccountType.Vehicle
                    or AccountType.OtherAsset;

    /// <inheritdoc />
    public int Priority => 10;

    /// <inheritdoc />
    public async Task<Money> CalculateBalanceAsync(
        AccountId accountId,
        CancellationToken ct = default)
    {
        var account = await _accountRepository.GetByIdAsync(accountId, ct);

        // A missing account is not treated as an error. It is logged and reported as a zero USD
        // balance, whatever currency the account would have had.
        if (account == null)
        {
            _logger.LogWarning("Account {AccountId} not found for balance calculation", accountId.Value);
            return Money.Zero(Currency.USD);
        }

        // For Asset accounts, prioritize EstimatedValue from type-specific data if set
        // This allows users to record value changes without creating transactions
        var estimatedValue = GetEstimatedValue(account);
        // A missing estimate, or one of zero or less, falls through to the opening balance;
        // OtherAsset accounts always take this path because GetEstimatedValue returns null for
        // them. Example: an estimate of 0 with an opening balance of 150000 yields 150000.
        if (estimatedValue.HasValue && estimatedValue.Value > 0)
        {
            _logger.LogDebug(
                "Using estimated value for {AccountName}: {EstimatedValue}",
                account.Name, estimatedValue.Value);
            // The estimate is a bare decimal, so it is wrapped in the account's own currency.
            return new Money(estimatedValue.Value, account.Currency);
        }

        // Fall back to opening balance if no estimated value is set
        _logger.LogDebug(
            "Using opening balance for {AccountName}: {Balance}",
            account.Name, account.OpeningBalance.Amount);

        // The opening balance is returned as stored, already carrying its currency.
        return account.OpeningBalance;
    }

    /// <inheritdoc />
    public async Task<Money> CalculateBalanceAsOfDateAsync(
        AccountId accountId,
        DateOnly asOfDate,
        CancellationToken ct = default)
    {
        // For asset accounts, the as-of-date version returns the current calculated value
        return await CalculateBalanceAsync(accountId, ct);
    }

    /// <inheritdoc />
    public async Task<BalanceCalculationResult> GetCalculationDetailAsync(
        AccountId accountId,
        CancellationToken ct = default)
    {
        var account = await _accountRepository.GetByIdAsync(accountId, ct);

        // Unlike CalculateBalanceAsync, no warning is logged here for a missing account.
        if (account == null)
        {
            return BalanceCalculationResult.Simple(Money.Zero(Currency.USD));
        }

        var estimatedValue = GetEstimatedValue(account);
        // Any estimate that is present is used here, including zero or negative ones that
        // CalculateBalanceAsync would skip; only a null estimate falls back to the opening balance
        // amount.
        var currentValue = estimatedValue ?? account.OpeningBalance.Amount;

        // IsManualValue is true exactly when no estimate was found, that is, when currentValue
        // came from the opening balance.
        var metrics = new Dictionary<string, object>
        {
            ["IsManualValue"] = !estimatedValue.HasValue
        };

        // Add type-specific metrics
        switch (account.AccountType)
        {
            case AccountType.RealEstate:
                AddRealEstateMetrics(account, metrics, currentValue);
                break;

            case AccountType.Vehicle:
                AddVehicleMetrics(account, metrics, currentValue);
                break;

            // OtherAsset, and any other type that reaches this method, gets only the generic
            // metrics.
            default:
                AddGenericAssetMetrics(account, metrics);
                break;
        }

        // Assets have no transaction breakdown, so the simple result form carries just the value
        // and the metrics.
        return BalanceCalculationResult.Simple(
            new Money(currentValue, account.Currency),
            metrics);
    }

    /// <summary>
    /// Reads EstimatedValue from the type data that matches the account type. Returns null for
    /// types without an estimate field or when that type data is absent.
    /// </summary>
    private static decimal? GetEstimatedValue(Account account)
    {
        return account.AccountType switch
        {
            AccountType.RealEstate => account.GetTypeSpecificData<RealEstateData>()?.EstimatedValue,
            AccountType.Vehicle => account.GetTypeSpecificData<VehicleData>()?.EstimatedValue,
            _ => null
        };
    }

    private static void AddRealEstateMetrics(
        Account account,
        Dictionary<string, object> metrics,
        decimal currentValue)
    {
        var realEstateData = account.GetTypeSpecificData<RealEstateData>();
        // Without real-estate type data, only IsManualValue is reported.
        if (realEstateData == null) return;

        metrics["PropertyType"] = realEstateData.PropertyType;
        metrics["EstimatedValue"] = realEstateData.EstimatedValue;

        // Calculate appreciation if purchase price is known
        if (realEstateData.PurchasePrice.HasValue)
        {
            metrics["PurchasePrice"] = realEstateData.PurchasePrice.Value;
            // Appreciation is measured against currentValue, which may be the opening balance when
            // no estimate exists. Example: current 300000 and purchase 250000 give 50000, and
            // (50000 / 250000) * 100 = 20.00 percent. A purchase price of 0 reports 0 percent
            // instead of dividing by zero.
            var appreciation = currentValue - realEstateData.PurchasePrice.Value;
            var appreciationPercent = realEstateData.PurchasePrice.Value != 0
                ? (appreciation / realEstateData.PurchasePrice.Value) * 100
                : 0m;
            metrics["Appreciation"] = appreciation;
            metrics["AppreciationPercent"] = Math.Round(appreciationPercent, 2);
        }

        // Mortgage link
        if (realEstateData.LinkedMortgageAccountId.HasValue)
        {
            metrics["LinkedMortgageAccountId"] = realEstateData.LinkedMortgageAccountId.Value;
        }

        // Address info
        if (!string.IsNullOrEmpty(realEstateData.Address))
        {
            // Parts are joined with fixed separators and only the ends are trimmed. With only
            // Address set, the trailing ", ,  " is removed. A missing City between a present
            // Address and State still leaves ", ," in the middle.
            var fullAddress = $"{realEstateData.Address}, {realEstateData.City}, {realEstateData.State} {realEstateData.Zip}".Trim(',', ' ');
            metrics["Address"] = fullAddress;
        }

        // Last appraisal date
        if (realEstateData.LastAppraisalDate.HasValue)
        {
            // The date is stored as year-month-day text rather than as a date value.
            metrics["LastAppraisalDate"] = realEstateData.LastAppraisalDate.Value.ToString("yyyy-MM-dd");
        }

        // Property tax
        if (realEstateData.PropertyTax.HasValue)
        {
            metrics["AnnualPropertyTax"] = realEstateData.PropertyTax.Value;
        }

        // Rental income if set
        if (realEstateData.RentalIncome.HasValue && realEstateData.RentalIncome.Value > 0)
        {
            // Rental income and tenant status are reported only for positive income; zero or
            // negative income leaves out both keys.
            metrics["MonthlyRentalIncome"] = realEstateData.RentalIncome.Value;
            metrics["TenantStatus"] = realEstateData.TenantStatus;
        }
    }

    private static void AddVehicleMetrics(
        Account account,
        Dictionary<string, object> metrics,
        decimal currentValue)
    {
        var vehicleData = account.GetTypeSpecificData<VehicleData>();
        // Without vehicle type data, only IsManualValue is reported.
        if (vehicleData == null) return;

        // Trim removes the space left at either end when Year or Model renders as empty.
        metrics["VehicleDescription"] = $"{vehicleData.Year} {vehicleData.Make} {vehicleData.Model}".Trim();
        metrics["EstimatedValue"] = vehicleData.EstimatedValue;

        // Calculate depreciation if purchase price is known
        if (vehicleData.PurchasePrice.HasValue)
        {
            metrics["PurchasePrice"] = vehicleData.PurchasePrice.Value;
            // Depreciation is purchase minus current, the reverse of appreciation, so a value
            // above the purchase price gives a negative figure. Example: purchase 30000 and
            // current 21000 give 9000 and 30.00 percent.
            var depreciation = vehicleData.PurchasePrice.Value - currentValue;
            var depreciationPercent = vehicleData.PurchasePrice.Value != 0
                ? (depreciation / vehicleData.PurchasePrice.Value) * 100
                : 0m;
            metrics["Depreciation"] = depreciation;
            metrics["DepreciationPercent"] = Math.Round(depreciationPercent, 2);
        }

        // Mileage
        if (vehicleData.CurrentMileage.HasValue)
        {
            metrics["CurrentMileage"] = vehicleData.CurrentMileage.Value;
        }

        // Linked loan
        if (vehicleData.LinkedLoanAccountId.HasValue)
        {
            metrics["LinkedLoanAccountId"] = vehicleData.LinkedLoanAccountId.Value;
        }

        // Last valuation date
        if (vehicleData.LastValueEstimateDate.HasValue)
        {
            metrics["LastValueEstimateDate"] = vehicleData.LastValueEstimateDate.Value.ToString("yyyy-MM-dd");
        }
    }

    private static void AddGenericAssetMetrics(
        Account account,
        Dictionary<string, object> metrics)
    {
        metrics["AssetType"] = "Other";
        // This reads CurrentBalance from the account entity, not the currentValue computed in
        // GetCalculationDetailAsync, so the two figures can differ.
        metrics["CurrentValue"] = account.CurrentBalance.Amount;
    }
}
