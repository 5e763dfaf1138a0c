/*
 * Computes a loan account's balance as its opening balance plus the plain sum of its transaction
 * amounts, with no sign flipping. So with a negative opening balance, positive transactions reduce
 * what is owed. All three methods load the account first and return zero money when it is not
 * found. The detail method repeats the same sum over all transactions and derives the original
 * amount, remaining balance, total paid and payoff percentage from it. It adds rate, payment and
 * date fields when LoanAccountData is present.
 */
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Accounts.TypeData;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;
using Microsoft.Extensions.Logging;

namespace RenlaRa.Application.Accounts.Calculators;

/// <summary>
/// Balance calculator for loan/mortgage accounts.
/// Calculates remaining principal and provides loan-specific metrics.
/// </summary>
public class LoanAccountCalculator : IAccountBalanceCalculator
{
    private readonly IAccountRepository _accountRepository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly ILogger<LoanAccountCalculator> _logger;

    public LoanAccountCalculator(
        IAccountRepository accountRepository,
        ITransactionRepository transactionRepository,
        ILogger<LoanAccountCalculator> logger)
    {
        _accountRepository = accountRepository ?? throw new ArgumentNullException(nameof(accountRepository));
        _transactionRepository = transactionRepository ?? throw new ArgumentNullException(nameof(transactionRepository));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Accepts whatever AccountType.IsLoanAccount() reports as a loan; Priority is a constant 10
    /// with no account-specific logic.
    /// </summary>
    public bool CanHandle(AccountType accountType) => accountType.IsLoanAccount();

    public int Priority => 10;

    public async Task<Money> CalculateBalanceAsync(AccountId accountId, CancellationToken ct = default)
    {
        var account = await _accountRepository.GetByIdAsync(accountId, ct);
        if (account == null)
        {
            _logger.LogWarning("Account {AccountId} not found for balance calculation", accountId.Value);
            // A missing account yields Money.Zero() rather than an exception; only this method
            // logs a warning first.
            return Money.Zero();
        }

        // Get all transactions
        var transactions = await _transactionRepository.GetByAccountAsync(accountId, cancellationToken: ct);

        // Sum all transaction amounts
        var transactionSum = transactions.Sum(t => t.Amount.Amount);

        // Loan balance = OpeningBalance + TransactionSum
        // For loans, opening balance is typically negative (amount owed)
        var balance = account.OpeningBalance.Amount + transactionSum;

        _logger.LogDebug(
            "Calculated loan balance for {AccountName}: Opening={Opening}, TransactionSum={TransactionSum}, Balance={Balance}",
            account.Name, account.OpeningBalance.Amount, transactionSum, balance);

        // Example: an opening balance of -10,000 and transactions summing to +2,500 give -7,500,
        // i.e. 7,500 still owed; the currency comes from the account.
        return new Money(balance, account.Currency);
    }

    public async Task<Money> CalculateBalanceAsOfDateAsync(AccountId accountId, DateOnly asOfDate, CancellationToken ct = default)
    {
        var account = await _accountRepository.GetByIdAsync(accountId, ct);
        if (account == null)
        {
            return Money.Zero();
        }

        // DateOnly.MinValue as the lower bound leaves asOfDate as the only limit, so the sum
        // covers the account's history up to that date.
        var transactions = await _transactionRepository.GetByAccountAndDateRangeAsync(
            accountId, DateOnly.MinValue, asOfDate, cancellationToken: ct);

        var transactionSum = transactions.Sum(t => t.Amount.Amount);
        var balance = account.OpeningBalance.Amount + transactionSum;
        return new Money(balance, account.Currency);
    }

    public async Task<BalanceCalculationResult> GetCalculationDetailAsync(AccountId accountId, CancellationToken ct = default)
    {
        var account = await _accountRepository.GetByIdAsync(accountId, ct);
        if (account == null)
        {
            return BalanceCalculationResult.Simple(Money.Zero());
        }

        // Materialized with ToList because the sequence is read twice, once for the sum and once
        // for the payment count.
        var transactions = (await _transactionRepository.GetByAccountAsync(accountId, cancellationToken: ct)).ToList();
        var transactionSum = transactions.Sum(t => t.Amount.Amount);
        var balance = account.OpeningBalance.Amount + transactionSum;

        // Get loan-specific data
        var loanData = account.GetTypeSpecificData<LoanAccountData>();
        // Without LoanAccountData, the magnitude of the opening balance stands in for the original
        // amount, so a -10,000 opening gives 10,000.
        var originalLoanAmount = loanData?.OriginalAmount ?? Math.Abs(account.OpeningBalance.Amount);
        var remainingBalance = Math.Abs(balance);
        // Total paid is the magnitude of the net transaction sum, so any charges posted to the
        // loan offset payments rather than adding to them.
        var totalPaid = Math.Abs(transactionSum);

        // Calculate payoff progress
        var payoffProgress = originalLoanAmount > 0
            ? ((originalLoanAmount - remainingBalance) / originalLoanAmount) * 100
            : 0;

        // Continuing the example, (10,000 - 7,500) / 10,000 * 100 gives a payoff progress of 25,
        // rounded to two decimals here; a zero original amount gives 0 instead of dividing by
        // zero.
        var additionalInfo = new Dictionary<string, object>
        {
            ["OriginalLoanAmount"] = originalLoanAmount,
            ["RemainingBalance"] = remainingBalance,
            ["TotalPaid"] = totalPaid,
            ["PayoffProgressPercent"] = Math.Round(payoffProgress, 2),
            ["PaymentCount"] = transactions.Count
        };

        // Add loan-specific details if available
        if (loanData != null)
        {
            additionalInfo["InterestRate"] = loanData.InterestRate;
            additionalInfo["InterestType"] = loanData.InterestType;
            additionalInfo["MonthlyPayment"] = loanData.PaymentAmount;

            // Calculate remaining payments if maturity date exists
            if (loanData.MaturityDate.HasValue)
            {
                var today = DateOnly.FromDateTime(DateTime.Today);
                // Counts calendar months and ignores the day. Maturity in month 3 of the year five
                // ahead, seen from month 11 today, gives 5*12 + (3-11) = 52. A past maturity goes
                // negative and is clamped to 0 below.
                var monthsUntilMaturity = (loanData.MaturityDate.Value.Year - today.Year) * 12 +
                                         (loanData.MaturityDate.Value.Month - today.Month);
                additionalInfo["RemainingPayments"] = Math.Max(0, monthsUntilMaturity);
                additionalInfo["MaturityDate"] = loanData.MaturityDate.Value.ToString("yyyy-MM-dd");
            }

            if (loanData.NextPaymentDate.HasValue)
            {
                additionalInfo["NextPaymentDate"] = loanData.NextPaymentDate.Value.ToString("yyyy-MM-dd");
            }
        }

        // The result receives the opening balance and the transaction sum separately, not the
        // computed balance, and the sum reuses the account's currency.
        return BalanceCalculationResult.FromTransactions(
            account.OpeningBalance,
            new Money(transactionSum, account.Currency),
            transactions.Count,
            additionalInfo);
    }
}
