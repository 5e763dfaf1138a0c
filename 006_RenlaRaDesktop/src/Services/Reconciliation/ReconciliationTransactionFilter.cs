/*
 * Narrows and orders reconciliation rows of any type, with the caller supplying a selector
 * delegate for each field that is read. FilterAndSort chains an inclusive date range, a text
 * search, a named filter and a named sort as deferred LINQ steps. Nothing runs until the result is
 * enumerated, and each enumeration calls the selectors again. The option arrays hold the names the
 * switch expressions recognise. Any other name leaves rows unfiltered or sorts them by date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenlaRa.Desktop.ViewModels.Reconciliation;

namespace RenlaRa.Desktop.Services.Reconciliation;

public static class ReconciliationTransactionFilter
{
    public static readonly string[] FilterOptions = ["All", "Charges", "Payments", "Cleared", "Uncleared", "Checks", "Issues"];
    public static readonly string[] SortOptions = ["Date", "Amount", "Payee", "Status"];

    public static IEnumerable<T> FilterAndSort<T>(
        IEnumerable<T> transactions,
        string? searchText,
        string filter,
        string sort,
        Func<T, string> payeeSelector,
        Func<T, decimal> amountSelector,
        Func<T, string?> checkNumberSelector,
        Func<T, string?> categorySelector,
        Func<T, bool> isClearedSelector,
        Func<T, bool> isCheckSelector,
        Func<T, ReconciliationStatus> statusSelector,
        Func<T, DateOnly> dateSelector,
        DateOnly? startDate = null,
        DateOnly? endDate = null)
    {
        IEnumerable<T> filtered = transactions;

        if (startDate.HasValue)
        {
            filtered = filtered.Where(t => dateSelector(t) >= startDate.Value);
        }

        if (endDate.HasValue)
        {
            filtered = filtered.Where(t => dateSelector(t) <= endDate.Value);
        }

        // The amount is searched in its current-culture currency form, so typing part of the
        // displayed amount, such as 12.50, can match.
        filtered = ApplyTextSearch(filtered, searchText, payeeSelector, t => amountSelector(t).ToString("C2"), checkNumberSelector, categorySelector);
        filtered = ApplyFilter(filtered, filter, amountSelector, isClearedSelector, isCheckSelector, statusSelector);
        filtered = ApplySort(filtered, sort, dateSelector, amountSelector, payeeSelector, statusSelector);

        return filtered;
    }

    public static IEnumerable<T> ApplyTextSearch<T>(
        IEnumerable<T> transactions,
        string? searchText,
        Func<T, string> payeeSelector,
        Func<T, string> formattedAmountSelector,
        Func<T, string?> checkNumberSelector,
        Func<T, string?> categorySelector)
    {
        if (string.IsNullOrWhiteSpace(searchText))
        {
            return transactions;
        }

        // Payee and category are lowercased before comparison. The formatted amount and the check
        // number are compared as they are against the lowercased term. The term is not trimmed, so
        // surrounding spaces must match too.
        var search = searchText.ToLowerInvariant();
        return transactions.Where(t =>
            payeeSelector(t).ToLowerInvariant().Contains(search) ||
            formattedAmountSelector(t).Contains(search) ||
            (checkNumberSelector(t)?.Contains(search) ?? false) ||
            (categorySelector(t)?.ToLowerInvariant().Contains(search) ?? false));
    }

    public static IEnumerable<T> ApplyFilter<T>(
        IEnumerable<T> transactions,
        string filter,
        Func<T, decimal> amountSelector,
        Func<T, bool> isClearedSelector,
        Func<T, bool> isCheckSelector,
        Func<T, ReconciliationStatus> statusSelector)
    {
        // Zero amounts fall in neither Charges nor Payments. Issues keeps every row whose status
        // is anything other than Matched.
        return filter switch
        {
            "Charges" => transactions.Where(t => amountSelector(t) < 0),
            "Payments" => transactions.Where(t => amountSelector(t) > 0),
            "Cleared" => transactions.Where(t => isClearedSelector(t)),
            "Uncleared" => transactions.Where(t => !isClearedSelector(t)),
            "Checks" => transactions.Where(t => isCheckSelector(t)),
            "Issues" => transactions.Where(t => statusSelector(t) != ReconciliationStatus.Matched),
            _ => transactions,
        };
    }

    public static IEnumerable<T> ApplySort<T>(
        IEnumerable<T> transactions,
        string sort,
        Func<T, DateOnly> dateSelector,
        Func<T, decimal> amountSelector,
        Func<T, string> payeeSelector,
        Func<T, ReconciliationStatus> statusSelector)
    {
        // Amount sorts by magnitude, largest first, so -500 comes before 200. Status follows the
        // enum's underlying values, and the default puts the oldest date first. OrderBy is stable,
        // so rows with equal keys keep their incoming order.
        return sort switch
        {
            "Amount" => transactions.OrderByDescending(t => Math.Abs(amountSelector(t))),
            "Payee" => transactions.OrderBy(t => payeeSelector(t), StringComparer.OrdinalIgnoreCase),
            "Status" => transactions.OrderBy(t => statusSelector(t)),
            _ => transactions.OrderBy(t => dateSelector(t)),
        };
    }

    /// <summary>
    /// The comparison is order-sensitive and uses each type's default equality, so the same items
    /// in a different order count as unequal.
    /// </summary>
    public static bool AreSequencesEqual<T>(IReadOnlyList<T> a, IReadOnlyList<T> b)
    {
        if (a.Count != b.Count)
        {
            return false;
        }

        for (var i = 0; i < a.Count; i++)
        {
            if (!EqualityComparer<T>.Default.Equals(a[i], b[i]))
            {
                return false;
            }
        }

        return true;
    }
}
