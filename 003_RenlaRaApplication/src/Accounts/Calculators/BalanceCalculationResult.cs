namespace RenlaRa.Application.Accounts.Calculators;

using RenlaRa.Domain.Common;

/// <summary>
/// Represents the result of a balance calculation with detailed breakdown.
/// </summary>
/// <param name="OpeningBalance">The opening balance before transactions.</param>
/// <param name="TransactionSum">The sum of all transactions.</param>
/// <param name="CalculatedBalance">The calculated balance.</param>
/// <param name="TransactionCount">The number of transactions included.</param>
/// <param name="Metrics">Additional calculation metrics (varies by account type).</param>
public record BalanceCalculationResult(
    Money OpeningBalance,
    Money TransactionSum,
    Money CalculatedBalance,
    int TransactionCount,
    Dictionary<string, object>? Metrics = null)
{
    /// <summary>
    /// Creates a result where the balance is taken as is, without transactions.
    /// </summary>
    public static BalanceCalculationResult Simple(Money balance, Dictionary<string, object>? metrics = null) =>
        new(balance, Money.Zero(balance.Currency), balance, 0, metrics);

    /// <summary>
    /// Creates a result from an opening balance plus a sum of transactions.
    /// </summary>
    public static BalanceCalculationResult FromTransactions(
        Money openingBalance,
        Money transactionSum,
        int transactionCount,
        Dictionary<string, object>? metrics = null) =>
        new(
            openingBalance,
            transactionSum,
            new Money(openingBalance.Amount + transactionSum.Amount, openingBalance.Currency),
            transactionCount,
            metrics);
}
