/*
 * Groups a flat list of transactions by calendar month, oldest first, and splits each month into
 * an Income section and an Expenses section of category rows. Both public entry points go through
 * Compute; only the transactions variant also builds a row for each transaction, with an account
 * name looked up from the supplied map. IsIncome and IsExpense decide which section a transaction
 * lands in.
 */
using System.Collections.Generic;
using System.Linq;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Desktop.ViewModels.Reports;

internal static class IncomeVsExpenseReportGrouper
{
    public static List<MonthDetailGroupViewModel> ComputeDetailGroups(
        IReadOnlyList<TransactionListItemDto> cached)
        => Compute(cached, accountNameById: null, populateTransactions: false);

    public static List<MonthDetailGroupViewModel> ComputeTransactionsGroups(
        IReadOnlyList<TransactionListItemDto> cached,
        IReadOnlyDictionary<System.Guid, string> accountNameById)
        => Compute(cached, accountNameById, populateTransactions: true);

    private static List<MonthDetailGroupViewModel> Compute(
        IReadOnlyList<TransactionListItemDto> cached,
        IReadOnlyDictionary<System.Guid, string>? accountNameById,
        bool populateTransactions)
    {
        var result = new List<MonthDetailGroupViewModel>();
        // Null or empty input returns an empty list instead of throwing.
        if (cached == null || cached.Count == 0)
            return result;

        var byMonth = cached
            .GroupBy(t => new { t.Date.Year, t.Date.Month })
            .OrderBy(g => g.Key.Year)
            .ThenBy(g => g.Key.Month);

        foreach (var grp in byMonth)
        {
            var monthDate   = new System.DateTime(grp.Key.Year, grp.Key.Month, 1);
            // The month label is formatted with the current culture, so month abbreviations follow
            // the user's locale.
            var monthLabel  = monthDate.ToString("MMM yyyy");
            // A transaction neither predicate accepts is left out of both sections and out of
            // TransactionCount. Examples are an unrecognised CategoryType, or an untyped amount of
            // zero.
            var incomeTxns  = grp.Where(IsIncome).ToList();
            var expenseTxns = grp.Where(IsExpense).ToList();

            decimal income   = incomeTxns.Sum(t => t.Amount);
            // Expense amounts are negated so that negative outflows add up to a positive total.
            // For example, -40 and -10 give 50, and with income of 120 the net is 70. A net of
            // exactly zero also counts as positive.
            decimal expenses = expenseTxns.Sum(t => -t.Amount);
            decimal net      = income - expenses;

            var monthVm = new MonthDetailGroupViewModel
            {
                MonthLabel   = monthLabel,
                Income       = income,
                Expenses     = expenses,
                Net          = net,
                IsNetPositive = net >= 0,
                TransactionCount = incomeTxns.Count + expenseTxns.Count,
                IsExpanded   = true
            };

            var incomeSection = BuildSection(
                "Income", isIncome: true, amount: income,
                transactions: incomeTxns,
                accountNameById: accountNameById,
                populateTransactions: populateTransactions);
            monthVm.Sections.Add(incomeSection);

            var expenseSection = BuildSection(
                "Expenses", isIncome: false, amount: expenses,
                transactions: expenseTxns,
                accountNameById: accountNameById,
                populateTransactions: populateTransactions);
            monthVm.Sections.Add(expenseSection);

            result.Add(monthVm);
        }

        return result;
    }

    private static IncomeExpenseSectionViewModel BuildSection(
        string sectionName,
        bool isIncome,
        decimal amount,
        IReadOnlyList<TransactionListItemDto> transactions,
        IReadOnlyDictionary<System.Guid, string>? accountNameById,
        bool populateTransactions)
    {
        var section = new IncomeExpenseSectionViewModel
        {
            SectionName = sectionName,
            IsIncome = isIncome,
            Amount = amount,
            TransactionCount = transactions.Count,
            IsExpanded = true
        };

        // Null category names merge into a single "Uncategorized" row. Each group's sum uses the
        // same sign flip as the section, so the largest income or spending category comes first.
        var catGroups = transactions
            .GroupBy(t => t.CategoryName ?? "Uncategorized")
            .Select(g => new
            {
                CategoryName = g.Key,
                Amount = isIncome ? g.Sum(t => t.Amount) : g.Sum(t => -t.Amount),
                Items = g.ToList()
            })
            .OrderByDescending(g => g.Amount);

        foreach (var grp in catGroups)
        {
            var catRow = new IncomeExpenseCategoryRowViewModel
            {
                CategoryName     = grp.CategoryName,
                Amount           = grp.Amount,
                IsIncome         = isIncome,
                TransactionCount = grp.Items.Count,
                IsExpanded       = false
            };

            // The detail variant passes false, so its category rows report totals and counts but
            // hold no transaction rows.
            if (populateTransactions)
            {
                // Transactions are listed newest first; on the same date, the larger displayed
                // amount comes first.
                foreach (var t in grp.Items
                    .OrderByDescending(t => t.Date)
                    .ThenByDescending(t => isIncome ? t.Amount : -t.Amount))
                {
                    catRow.Transactions.Add(new TransactionRowViewModel
                    {
                        Date        = t.Date,
                        Payee       = t.PayeeDisplayName ?? string.Empty,
                        Memo        = t.Memo,
                        AccountName = accountNameById != null && accountNameById.TryGetValue(t.AccountId, out var acctName) ? acctName : null,
                        Amount      = isIncome ? t.Amount : -t.Amount
                    });
                }
            }

            section.Categories.Add(catRow);
        }

        return section;
    }

    internal static bool IsIncome(TransactionListItemDto t)
    {
        // A category type that parses, ignoring case, decides the result whatever the amount's
        // sign.
        if (t.CategoryType != null
            && System.Enum.TryParse<CategoryType>(t.CategoryType, ignoreCase: true, out var ct))
            return ct.IsIncomeLike();

        // Legacy transactions with no categoryType stamped: infer from sign.
        if (t.CategoryType != null) return false; // unknown string — don't guess
        // Only an untyped transaction falls back to its sign, so a zero amount is neither income
        // nor expense.
        return t.Amount > 0;
    }

    internal static bool IsExpense(TransactionListItemDto t)
    {
        if (t.CategoryType != null
            && System.Enum.TryParse<CategoryType>(t.CategoryType, ignoreCase: true, out var ct))
            return ct.IsExpenseLike();

        // Legacy transactions with no categoryType stamped: infer from sign.
        if (t.CategoryType != null) return false;
        // This mirrors IsIncome. Under that rule no transaction can be both, so none is counted in
        // both sections.
        return t.Amount < 0;
    }
}
