namespace RenlaRa.Desktop.Services.Transactions;

/// <summary>
/// Pure calculation logic for running balance computation.
/// Running balance is computed in chronological order (oldest first)
/// regardless of the current display sort, ensuring accuracy when
/// filtering by account and sorting by date.
/// </summary>
public static class RunningBalanceCalculator
{
    /// <summary>
    /// Calculates running balances for transactions sorted by date.
    /// The balance at each transaction is the opening balance plus all
    /// prior transactions in chronological order.
    /// </summary>
    /// <typeparam name="T">The transaction type.</typeparam>
    /// <param name="transactions">The transactions to calculate balances for.</param>
    /// <param name="openingBalance">The starting balance before any transactions.</param>
    /// <param name="dateSelector">Selects the transaction date.</param>
    /// <param name="idSelector">Selects the transaction ID for deterministic ordering.</param>
    /// <param name="amountSelector">Selects the signed transaction amount (positive for credits, negative for debits).</param>
    /// <param name="balanceSetter">Sets the calculated running balance on a transaction.</param>
    /// <returns>The final running balance after all transactions.</returns>
    public static decimal Calculate<T>(
        IEnumerable<T> transactions,
        decimal openingBalance,
        Func<T, DateTime> dateSelector,
        Func<T, Guid> idSelector,
        Func<T, decimal> amountSelector,
        Action<T, decimal> balanceSetter)
    {
        // Any() may enumerate the source once more; a one-shot sequence would be consumed before
        // sorting.
        if (transactions == null || !transactions.Any())
            return openingBalance;

        decimal runningBalance = openingBalance;
        // Sorted chronologically whatever the display order; the ID tiebreak keeps same-day
        // balances stable between refreshes.
        var sorted = transactions.OrderBy(dateSelector).ThenBy(idSelector).ToList();

        foreach (var tx in sorted)
        {
            // The balance includes this transaction: opening 100, amounts -30 then +50 give 70
            // then 120.
            runningBalance += amountSelector(tx);
            balanceSetter(tx, runningBalance);
        }

        return runningBalance;
    }

    /// <summary>
    /// Calculates running balances for transactions from raw data (amount, date, ID tuples).
    /// Returns a dictionary mapping transaction IDs to their running balances.
    /// </summary>
    public static Dictionary<Guid, decimal> Calculate(
        IEnumerable<(Guid Id, DateTime Date, decimal Amount)> transactions,
        decimal openingBalance)
    {
        var result = new Dictionary<Guid, decimal>();
        // Empty input returns an empty map, not the opening balance.
        if (transactions == null || !transactions.Any())
            return result;

        decimal runningBalance = openingBalance;
        var sorted = transactions.OrderBy(t => t.Date).ThenBy(t => t.Id).ToList();

        foreach (var (id, _, amount) in sorted)
        {
            runningBalance += amount;
            // Duplicate IDs keep the balance of the last one in sorted order.
            result[id] = runningBalance;
        }

        return result;
    }

    /// <summary>
    /// Calculates running balances for pre-sorted, already-ordered transactions.
    /// Use this when transactions are already sorted by date+secondary key.
    /// </summary>
    public static decimal CalculatePreSorted<T>(
        IReadOnlyList<T> sortedTransactions,
        decimal openingBalance,
        Func<T, decimal> amountSelector,
        Action<T, decimal> balanceSetter)
    {
        // The list order is trusted as given; a wrong order gives wrong balances without any
        // error.
        decimal runningBalance = openingBalance;
        for (int i = 0; i < sortedTransactions.Count; i++)
        {
            runningBalance += amountSelector(sortedTransactions[i]);
            balanceSetter(sortedTransactions[i], runningBalance);
        }
        return runningBalance;
    }

    /// <summary>
    /// Calculates the final balance from an opening balance and list of amounts.
    /// </summary>
    public static decimal CalculateFinalBalance(
        decimal openingBalance,
        IEnumerable<decimal> amounts)
    {
        // Order-independent, so it matches the last running balance of the sorted methods for the
        // same amounts.
        return openingBalance + amounts.Sum();
    }

    /// <summary>
    /// Determines whether running balance should be displayed:
    /// true when filtering by account AND sorting by date.
    /// </summary>
    public static bool ShouldShowRunningBalance(bool hasAccountFilter, bool isDateSort)
    {
        // Running balances only make sense with one account's rows in date order; other views mix
        // accounts or break the chronology.
        return hasAccountFilter && isDateSort;
    }
}
