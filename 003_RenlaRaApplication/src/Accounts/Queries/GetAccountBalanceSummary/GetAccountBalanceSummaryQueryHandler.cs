/*
 * Computes net worth figures for the active accounts flagged for inclusion in net worth. Each
 * account is priced by the calculator the factory returns for its account type, and an account
 * without one is left out of every figure. The resulting account and balance pairs feed three
 * views: asset and liability totals, a signed total per account type, and a category breakdown
 * built by BuildCategoryBreakdown using GetCategoryName.
 */
using MediatR;
using RenlaRa.Application.Accounts.Calculators;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;

namespace RenlaRa.Application.Accounts.Queries.GetAccountBalanceSummary;

/// <summary>
/// Handler for getting account balance summary
/// </summary>
public class GetAccountBalanceSummaryQueryHandler : IRequestHandler<GetAccountBalanceSummaryQuery, AccountBalanceSummaryDto>
{
    private readonly IAccountRepository _accountRepository;
    private readonly IAccountBalanceCalculatorFactory _calculatorFactory;

    public GetAccountBalanceSummaryQueryHandler(
        IAccountRepository accountRepository,
        IAccountBalanceCalculatorFactory calculatorFactory)
    {
        _accountRepository = accountRepository;
        _calculatorFactory = calculatorFactory;
    }

    public async Task<AccountBalanceSummaryDto> Handle(GetAccountBalanceSummaryQuery query, CancellationToken cancellationToken)
    {
        // Get all active accounts (regardless of FinancialClass)
        // Asset accounts have positive balances, liability accounts have negative balances
        var allAccounts = await _accountRepository.GetActiveAccountsAsync(cancellationToken);
        // The filter runs in memory after the repository call, so an excluded account is never
        // passed to a calculator.
        var accounts = allAccounts.Where(a => a.IncludeInNetWorth).ToList();

        var accountBalances = new List<(Account Account, decimal Balance)>();

        // Calculate balances using the appropriate calculator for each account type
        foreach (var account in accounts)
        {
            // A false result and a null calculator are treated the same way.
            if (!_calculatorFactory.TryGetCalculator(account.AccountType, out var calculator) || calculator == null)
            {
                // No calculator available for this account type, skip it
                continue;
            }

            var balance = await calculator.CalculateBalanceAsync(account.Id, cancellationToken);
            // Only the Amount of the calculated balance is kept. The account is stored beside it
            // so later steps can read its class and type.
            accountBalances.Add((account, balance.Amount));
        }

        var totalAssets = accountBalances
            .Where(ab => ab.Account.FinancialClass == FinancialClass.Asset)
            .Sum(ab => ab.Balance);

        // Math.Abs makes each liability positive whatever sign the calculator used, so balances of
        // -300 and 300 both add 300. An account whose class is neither Asset nor Liability counts
        // in neither total.
        var totalLiabilities = accountBalances
            .Where(ab => ab.Account.FinancialClass == FinancialClass.Liability)
            .Sum(ab => Math.Abs(ab.Balance));

        // Example: an asset at 1000 and a liability at -300 give assets 1000, liabilities 300 and
        // net worth 700.
        var netWorth = totalAssets - totalLiabilities;

        // Groups are keyed by the enum name as text. Liabilities are forced negative so each group
        // sum is a net value, and the -300 liability above shows as -300 under its type.
        var byAccountType = accountBalances
            .GroupBy(ab => ab.Account.AccountType.ToString())
            .ToDictionary(
                g => g.Key,
                g => g.Sum(ab => ab.Account.FinancialClass == FinancialClass.Liability
                    ? -Math.Abs(ab.Balance)
                    : ab.Balance));

        var categoryBreakdown = BuildCategoryBreakdown(accountBalances);

        return new AccountBalanceSummaryDto
        {
            TotalAssets = totalAssets,
            TotalLiabilities = totalLiabilities,
            NetWorth = netWorth,
            ByAccountType = byAccountType,
            CategoryBreakdown = categoryBreakdown
        };
    }

    /// <summary>
    /// Accumulates each account into a fixed set of categories, drops empty ones, and orders the
    /// rest by assets minus liabilities, largest first.
    /// </summary>
    private static List<NetWorthCategoryDto> BuildCategoryBreakdown(List<(Account Account, decimal Balance)> accountBalances)
    {
        // Each update below builds a new tuple with "with" and writes it back. Icon and Color pass
        // unchanged into the output.
        var categoryMap = new Dictionary<string, (
            decimal Assets,
            decimal Liabilities,
            int Count,
            string Icon,
            string Color)>
        {
            ["Cash & Banking"] = (0m, 0m, 0, "Money", "#10B981"),
            ["Investments"] = (0m, 0m, 0, "TrendingUp", "#6366F1"),
            ["Credit"] = (0m, 0m, 0, "CreditCard", "#F59E0B"),
            ["Loans"] = (0m, 0m, 0, "Home", "#EF4444"),
            ["Real Estate"] = (0m, 0m, 0, "Building", "#8B5CF6"),
            ["Vehicles"] = (0m, 0m, 0, "Car", "#3B82F6"),
            ["Other Assets"] = (0m, 0m, 0, "Briefcase", "#6B7280")
        };

        foreach (var (account, balance) in accountBalances)
        {
            var categoryName = GetCategoryName(account.AccountType);
            if (!categoryMap.ContainsKey(categoryName)) continue;

            var current = categoryMap[categoryName];
            // Any class other than Asset takes the liability branch and adds the absolute balance.
            // Count rises in both branches, so it covers asset and liability accounts alike.
            if (account.FinancialClass == FinancialClass.Asset)
            {
                categoryMap[categoryName] = current with
                {
                    Assets = current.Assets + balance,
                    Count = current.Count + 1
                };
            }
            else
            {
                categoryMap[categoryName] = current with
                {
                    Liabilities = current.Liabilities + Math.Abs(balance),
                    Count = current.Count + 1
                };
            }
        }

        return categoryMap
            .Where(kvp => kvp.Value.Count > 0)
            .OrderByDescending(kvp => kvp.Value.Assets - kvp.Value.Liabilities)
            .Select(kvp => new NetWorthCategoryDto
            {
                Category = kvp.Key,
                Assets = kvp.Value.Assets,
                Liabilities = kvp.Value.Liabilities,
                AccountCount = kvp.Value.Count,
                Icon = kvp.Value.Icon,
                Color = kvp.Value.Color
            })
            .ToList();
    }

    /// <summary>
    /// The discard arm sends every unlisted type to "Other Assets". A liability-class account of
    /// such a type therefore adds to that category's Liabilities.
    /// </summary>
    private static string GetCategoryName(AccountType accountType)
    {
        return accountType switch
        {
            AccountType.Checking or AccountType.Savings or
            AccountType.MoneyMarket or AccountType.Cash => "Cash & Banking",

            AccountType.Brokerage or AccountType.Account401k or AccountType.TraditionalIRA or
            AccountType.RothIRA => "Investments",

            AccountType.CreditCard => "Credit",

            AccountType.Mortgage or AccountType.PersonalLoan or
            AccountType.LineOfCredit or AccountType.StudentLoan => "Loans",

            AccountType.RealEstate => "Real Estate",

            AccountType.Vehicle => "Vehicles",

            _ => "Other Assets"
        };
    }
}
