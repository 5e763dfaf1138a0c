namespace RenlaRa.Desktop.Services.Transactions;

/// <summary>
/// Pure LINQ-based sorting logic for transaction grids.
/// </summary>
public static class TransactionSortComparer
{
    /// <summary>
    /// Sorts sequences by the specified column with appropriate comparison logic.
    /// </summary>
    /// <typeparam name="T">The transaction type.</typeparam>
    /// <param name="transactions">The transactions to sort.</param>
    /// <param name="sortColumn">The column name to sort by.</param>
    /// <param name="ascending">True for ascending, false for descending.</param>
    /// <param name="dateSelector">Selects the date for Date sorting.</param>
    /// <param name="idSelector">Selects the ID for deterministic Date sort ordering.</param>
    /// <param name="payeeSelector">Selects the payee for Payee sorting.</param>
    /// <param name="accountNameSelector">Selects the account name for Account sorting.</param>
    /// <param name="categorySelector">Selects the category for Category sorting.</param>
    /// <param name="amountSelector">Selects the amount for Amount sorting.</param>
    /// <param name="statusSelector">Selects the status for Status sorting.</param>
    /// <param name="memoSelector">Optional memo selector for Memo sorting.</param>
    /// <param name="checkNumberSelector">Optional check number selector for CheckNumber sorting.</param>
    public static IEnumerable<T> Sort<T>(
        IEnumerable<T> transactions,
        string sortColumn,
        bool ascending,
        Func<T, DateTime> dateSelector,
        Func<T, Guid> idSelector,
        Func<T, string> payeeSelector,
        Func<T, string> accountNameSelector,
        Func<T, string?> categorySelector,
        Func<T, decimal> amountSelector,
        Func<T, object> statusSelector,
        Func<T, string?>? memoSelector = null,
        Func<T, string?>? checkNumberSelector = null)
    {
        // Column names must match exactly, case included; unknown names fall back to newest first
        // by date.
        return sortColumn switch
        {
            "Date" => SortByDate(transactions, ascending, dateSelector, idSelector),
            "Payee" => SortByString(transactions, ascending, payeeSelector),
            "Account" => SortByString(transactions, ascending, accountNameSelector),
            "Category" => SortByCategory(transactions, ascending, categorySelector),
            "Memo" => memoSelector == null ? transactions : SortByString(transactions, ascending, memoSelector),
            "CheckNumber" => checkNumberSelector == null ? transactions : SortByCheckNumber(transactions, ascending, checkNumberSelector),
            "Amount" => SortByAmount(transactions, ascending, amountSelector),
            "Status" => SortByStatus(transactions, ascending, statusSelector),
            _ => SortByDate(transactions, false, dateSelector, idSelector)
        };
    }

    /// <summary>
    /// Sorts by date with deterministic tiebreak on ID.
    /// Ascending sorts earliest first.
    /// </summary>
    public static IEnumerable<T> SortByDate<T>(
        IEnumerable<T> transactions,
        bool ascending,
        Func<T, DateTime> dateSelector,
        Func<T, Guid> idSelector)
    {
        return ascending
            ? transactions.OrderBy(dateSelector).ThenBy(idSelector)
            : transactions.OrderByDescending(dateSelector).ThenByDescending(idSelector);
    }

    /// <summary>
    /// Sorts by string column (Payee, Account) with blanks-last ordering.
    /// </summary>
    public static IEnumerable<T> SortByString<T>(
        IEnumerable<T> transactions,
        bool ascending,
        Func<T, string> selector)
    {
        return ascending
            ? transactions.OrderBy(t => string.IsNullOrWhiteSpace(selector(t)) ? 1 : 0).ThenBy(selector, StringComparer.OrdinalIgnoreCase)
            : transactions.OrderBy(t => string.IsNullOrWhiteSpace(selector(t)) ? 1 : 0).ThenByDescending(selector, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Sorts by category with missing categories placed last in either direction.
    /// </summary>
    public static IEnumerable<T> SortByCategory<T>(
        IEnumerable<T> transactions,
        bool ascending,
        Func<T, string?> categorySelector)
    {
        return ascending
            ? transactions.OrderBy(t => categorySelector(t) ?? "zzz", StringComparer.OrdinalIgnoreCase)
            : transactions.OrderByDescending(t => categorySelector(t) ?? "", StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Sorts by numeric amount column.
    /// </summary>
    public static IEnumerable<T> SortByAmount<T>(
        IEnumerable<T> transactions,
        bool ascending,
        Func<T, decimal> amountSelector)
    {
        return ascending
            ? transactions.OrderBy(amountSelector)
            : transactions.OrderByDescending(amountSelector);
    }

    /// <summary>
    /// Sorts by status column.
    /// </summary>
    public static IEnumerable<T> SortByStatus<T>(
        IEnumerable<T> transactions,
        bool ascending,
        Func<T, object> statusSelector)
    {
        return ascending
            ? transactions.OrderBy(statusSelector)
            : transactions.OrderByDescending(statusSelector);
    }

    /// <summary>
    /// Sorts by check number — tries numeric sort first, falls back to string sort for non-numeric entries.
    /// </summary>
    public static IEnumerable<T> SortByCheckNumber<T>(
        IEnumerable<T> transactions,
        bool ascending,
        Func<T, string?> checkNumberSelector)
    {
        return ascending
            ? transactions.OrderBy(t => string.IsNullOrEmpty(checkNumberSelector(t)) ? 1 : 0)
                .ThenBy(t => long.TryParse(checkNumberSelector(t), out var n) ? n : long.MaxValue)
                .ThenBy(checkNumberSelector, StringComparer.OrdinalIgnoreCase)
            : transactions.OrderBy(t => string.IsNullOrEmpty(checkNumberSelector(t)) ? 1 : 0)
                .ThenByDescending(t => long.TryParse(checkNumberSelector(t), out var n) ? n : long.MinValue)
                .ThenByDescending(checkNumberSelector, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Determines the default sort direction for a column.
    /// Date and Amount default to descending (newest/largest first);
    /// all other columns default to ascending.
    /// </summary>
    public static bool GetDefaultSortDirection(string column)
    {
        // True means ascending; Date and Amount start descending when their header is first
        // chosen.
        return column is not ("Date" or "Amount");
    }

    /// <summary>
    /// Determines whether the given sort state is the default (Date ascending).
    /// </summary>
    public static bool IsDefaultSort(string sortColumn, bool ascending)
    {
        return sortColumn == "Date" && ascending;
    }
}
