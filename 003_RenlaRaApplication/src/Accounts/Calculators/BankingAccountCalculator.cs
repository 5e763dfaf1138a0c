/*
 * Computes balances for checking, savings, money market and cash accounts as the opening balance
 * plus the signed sum of the account's transactions. Positive amounts count as deposits and
 * negative amounts as withdrawals. Each method loads the account first; if it is missing, the
 * method returns a zero USD amount without querying transactions. The current and as-of-date
 * methods differ only in which transactions they sum. GetCalculationDetailAsync repeats the
 * current sum and adds deposit, withdrawal and last-date metrics.
 */
using Microsoft.Extensions.Logging;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Accounts.Calculators;

/// <summary>
/// Calculator for banking accounts (Checking, Savings, Money Market, Certificates of Deposit, Investment, Retirement, Cash).
/// Balance = OpeningBalance + SUM(Transaction.Amount)
/// </summary>
public class BankingAccountCalculator : IAccountBalanceCalculator
{
    private readonly IAccountRepository _accountRepository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly ILogger<BankingAccountCalculator> _logger;

    public BankingAccountCalculator(
        IAccountRepository accountRepository,
        ITransactionRepository transactionRepository,
        ILogger<BankingAccountCalculator> logger)
    {
        _accountRepository = accountRepository ?? throw new ArgumentNullException(nameof(accountRepository));
        _transactionRepository = transactionRepository ?? throw new ArgumentNullException(nameof(transactionRepository));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc />
    public bool CanHandle(AccountType accountType) =>
        accountType is AccountType.Checking
                    or AccountType.Savings
                    or AccountType.MoneyMarket
                    or AccountType.Cash;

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

        // Amounts are summed as plain decimals, and their currency is not compared with the
        // account's. Example: an opening balance of 1000 with transactions +500 and -200 gives
        // 1300. With no transactions the sum is 0, so the opening balance is returned.
        var transactionSum = (await _transactionRepository.GetByAccountAsync(
            accountId,
            cancellationToken: ct)).Sum(t => t.Amount.Amount);

        var balance = account.OpeningBalance.Amount + transactionSum;

        _logger.LogDebug(
            "Calculated balance for {AccountName}: Opening={Opening}, TransactionSum={TransactionSum}, Balance={Balance}",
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

        // Get transactions up to and including the date
        var transactions = await _transactionRepository.GetByAccountAndDateRangeAsync(
            accountId,
            startDate: DateOnly.MinValue,
            endDate: asOfDate,
            cancellationToken: ct);

        // Starting the range at DateOnly.MinValue covers all history up to and including asOfDate,
        // so opening balance plus this sum is the balance at the end of that day.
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

        // The results are materialized once because the list is walked several times below, for
        // the sums, Any, Max and Count.
        var transactions = (await _transactionRepository.GetByAccountAsync(
            accountId,
            cancellationToken: ct)).ToList();

        var transactionSum = transactions.Sum(t => t.Amount.Amount);

        // Calculate additional metrics
        var totalDeposits = transactions.Where(t => t.Amount.Amount > 0).Sum(t => t.Amount.Amount);
        // Withdrawals are reported as a positive total. Zero-amount transactions count toward
        // neither total but still toward the transaction count. Example: +500, -200 and 0 give
        // deposits 500, withdrawals 200 and a count of 3.
        var totalWithdrawals = transactions.Where(t => t.Amount.Amount < 0).Sum(t => Math.Abs(t.Amount.Amount));

        // The Any check guards Max, which throws on an empty sequence; accounts with no
        // transactions report N/A instead.
        var metrics = new Dictionary<string, object>
        {
            ["TotalDeposits"] = totalDeposits,
            ["TotalWithdrawals"] = totalWithdrawals,
            ["LastTransactionDate"] = transactions.Any()
                ? transactions.Max(t => t.Date).ToString("yyyy-MM-dd")
                : "N/A"
        };

        // The opening balance and the transaction sum are passed as separate parts rather than as
        // one combined balance.
        return BalanceCalculationResult.FromTransactions(
            account.OpeningBalance,
            new Money(transactionSum, account.Currency),
            transactions.Count,
            metrics);
    }
}
