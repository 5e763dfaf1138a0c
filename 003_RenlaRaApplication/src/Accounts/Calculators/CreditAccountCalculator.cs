/*
 * Computes balances for accounts whose type reports IsCreditAccount, using the same
 * opening-balance-plus-transactions sum as the banking calculator; a negative result means money
 * owed. The current and as-of-date methods match except for the date-bounded transaction query.
 * GetCalculationDetailAsync reads the credit limit from the account's credit type data. From the
 * computed balance it derives amount owed, available credit and utilization, then maps utilization
 * to a status band through GetUtilizationStatus.
 */
using Microsoft.Extensions.Logging;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Accounts.TypeData;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Accounts.Calculators;

/// <summary>
/// Calculator for debt/credit accounts (Credit Card, Loan, Mortgage).
/// </summary>
public class CreditAccountCalculator : IAccountBalanceCalculator
{
    private readonly IAccountRepository _accountRepository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly ILogger<CreditAccountCalculator> _logger;

    public CreditAccountCalculator(
        IAccountRepository accountRepository,
        ITransactionRepository transactionRepository,
        ILogger<CreditAccountCalculator> logger)
    {
        _accountRepository = accountRepository ?? throw new ArgumentNullException(nameof(accountRepository));
        _transactionRepository = transactionRepository ?? throw new ArgumentNullException(nameof(transactionRepository));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc />
    public bool CanHandle(AccountType accountType) =>
        accountType.IsCreditAccount();

    /// <inheritdoc />
    public int Priority => 10;

    /// <inheritdoc />
    public async Task<Money> CalculateBalanceAsync(
        AccountId accountId,
        CancellationToken ct = default)
    {
        var account = await _accountRepository.GetByIdAsync(accountId, ct);

        if (account == null)
        {
            _logger.LogWarning("Account {AccountId} not found for balance calculation", accountId.Value);
            return Money.Zero(Currency.USD);
        }

        // Charges are negative amounts and payments positive ones, so the sum is the signed
        // balance change. Example: opening 0, charges -1200 and -300, and a payment of +500 give
        // -1000.
        var transactionSum = (await _transactionRepository.GetByAccountAsync(
            accountId,
            cancellationToken: ct)).Sum(t => t.Amount.Amount);

        var balance = account.OpeningBalance.Amount + transactionSum;

        _logger.LogDebug(
            "Calculated credit balance for {AccountName}: Opening={Opening}, TransactionSum={TransactionSum}, Balance={Balance}",
            account.Name, account.OpeningBalance.Amount, transactionSum, balance);

        return new Money(balance, account.Currency);
    }

    /// <inheritdoc />
    public async Task<Money> CalculateBalanceAsOfDateAsync(
        AccountId accountId,
        DateOnly asOfDate,
        CancellationToken ct = default)
    {
        var account = await _accountRepository.GetByIdAsync(accountId, ct);

        if (account == null)
        {
            return Money.Zero(Currency.USD);
        }

        var transactions = await _transactionRepository.GetByAccountAndDateRangeAsync(
            accountId,
            startDate: DateOnly.MinValue,
            endDate: asOfDate,
            cancellationToken: ct);

        // As in the banking calculator, the range runs from DateOnly.MinValue through asOfDate
        // inclusive, so every earlier transaction is counted.
        var transactionSum = transactions.Sum(t => t.Amount.Amount);
        var balance = account.OpeningBalance.Amount + transactionSum;

        return new Money(balance, account.Currency);
    }

    /// <inheritdoc />
    public async Task<BalanceCalculationResult> GetCalculationDetailAsync(
        AccountId accountId,
        CancellationToken ct = default)
    {
        var account = await _accountRepository.GetByIdAsync(accountId, ct);

        if (account == null)
        {
            return BalanceCalculationResult.Simple(Money.Zero(Currency.USD));
        }

        // The results are materialized once because the list is walked again for charges, payments
        // and the count.
        var transactions = (await _transactionRepository.GetByAccountAsync(
            accountId,
            cancellationToken: ct)).ToList();

        var transactionSum = transactions.Sum(t => t.Amount.Amount);
        var balance = account.OpeningBalance.Amount + transactionSum;

        // Get credit-specific data
        var creditLimit = account.GetTypeSpecificData<CreditAccountData>()?.CreditLimit ?? 0m;

        // For credit accounts, negative balance means amount owed
        var amountOwed = balance < 0 ? Math.Abs(balance) : 0m;
        // With no credit type data or a zero limit, available credit and utilization both report
        // 0. Example: a limit of 5000 and a balance of -1500 give owed 1500, available 3500 and
        // utilization 30 percent. A positive balance gives owed 0.
        var availableCredit = creditLimit > 0 ? creditLimit - amountOwed : 0m;
        var utilizationPercent = creditLimit > 0 ? (amountOwed / creditLimit) * 100 : 0m;

        // Calculate charges and payments
        var totalCharges = transactions.Where(t => t.Amount.Amount < 0).Sum(t => Math.Abs(t.Amount.Amount));
        // Charges are the absolute values of negative amounts and payments are the positive
        // amounts; zero amounts appear in neither total.
        var totalPayments = transactions.Where(t => t.Amount.Amount > 0).Sum(t => t.Amount.Amount);

        // UtilizationStatus is computed from the unrounded percent, while UtilizationPercent is
        // rounded to two places. So 30.004 is shown as 30.00 but classed as Fair.
        var metrics = new Dictionary<string, object>
        {
            ["CreditLimit"] = creditLimit,
            ["BalanceOwed"] = amountOwed,
            ["AvailableCredit"] = availableCredit,
            ["UtilizationPercent"] = Math.Round(utilizationPercent, 2),
            ["TotalCharges"] = totalCharges,
            ["TotalPayments"] = totalPayments,
            ["UtilizationStatus"] = GetUtilizationStatus(utilizationPercent)
        };

        return BalanceCalculationResult.FromTransactions(
            account.OpeningBalance,
            new Money(transactionSum, account.Currency),
            transactions.Count,
            metrics);
    }

    /// <summary>
    /// Bands are checked from top to bottom with inclusive upper bounds. For example, 0 or less is
    /// None, 10 is Excellent, 10.01 is Good, 75 is High, and anything above 75 is Critical.
    /// </summary>
    private static string GetUtilizationStatus(decimal utilizationPercent)
    {
        return utilizationPercent switch
        {
            <= 0 => "None",
            <= 10 => "Excellent",
            <= 30 => "Good",
            <= 50 => "Fair",
            <= 75 => "High",
            _ => "Critical"
        };
    }
}
