using RenlaRa.Application.Transactions.DTOs;

namespace RenlaRa.Desktop.ViewModels.Reports;

/// <summary>Groups a range's transactions by payee (with nested category detail). Pure — no IO,
/// no dashboard dependency — so it backs the Spending-by-Payee widget and the full report alike.
/// Shape: payee total (desc) → categories (desc) → transactions
/// (date desc). The detail form additionally populates per-transaction rows.</summary>
internal static class SpendingByPayeeReportGrouper
{
    private static readonly string[] PayeeColors =
        { "#3B82F6", "#10B981", "#F59E0B", "#EF4444", "#8B5CF6", "#EC4899", "#06B6D4", "#84CC16", "#F97316", "#6366F1" };

    /// <summary>Groups with transaction rows INCLUDED, for the full Reports view: each category
    /// expands to its transactions (date desc then amount desc) and each transaction names the
    /// account it was spent from.</summary>
    public static List<PayeeDetailGroupViewModel> ComputeTransactionsGroups(
        IReadOnlyList<TransactionListItemDto> cached,
        decimal totalSpending,
        IReadOnlyDictionary<Guid, string> accountNameById)
        => Compute(cached, totalSpending, accountNameById, populateTransactions: true);

    /// <summary>Groups without transaction rows — fast path for the dashboard widget's grid
    /// (categories only, txns hidden).</summary>
    public static List<PayeeDetailGroupViewModel> ComputeDetailGroups(
        IReadOnlyList<TransactionListItemDto> cached, decimal totalSpending)
        => Compute(cached, totalSpending, null, populateTransactions: false);

    private static List<PayeeDetailGroupViewModel> Compute(
        IReadOnlyList<TransactionListItemDto> cached,
        decimal totalSpending,
        IReadOnlyDictionary<Guid, string>? accountNameById,
        bool populateTransactions)
    {
        var result = new List<PayeeDetailGroupViewModel>();
        if (cached == null || cached.Count == 0) return result;

        // Amounts are negated so outflows count as positive spend; payees with the largest spend
        // come first.
        var payeeGroups = cached
            .GroupBy(t => NormalizePayee(t.PayeeDisplayName))
            .OrderByDescending(g => g.Sum(t => -t.Amount))
            .ToList();

        // Counts only the payees emitted, so colours follow rank and wrap after ten payees.
        int colorIndex = 0;
        foreach (var payee in payeeGroups)
        {
            decimal payeeTotal = payee.Sum(t => -t.Amount);
            // A zero or negative total gives every row 0% rather than dividing by zero; e.g. 45 of
            // 300 gives 15.0.
            decimal payeePct = totalSpending > 0m ? Math.Round(payeeTotal / totalSpending * 100m, 1) : 0m;
            string color = PayeeColors[colorIndex % PayeeColors.Length];

            var group = new PayeeDetailGroupViewModel
            {
                PayeeName = payee.Key,
                Amount = payeeTotal,
                Percentage = payeePct,
                Color = color,
                TransactionCount = payee.Count(),
                IsExpanded = false
            };

            // A null category name falls into "Uncategorized", so all uncategorised spend for this
            // payee shares one row.
            var categoryGroups = payee
                .GroupBy(t => t.CategoryName ?? "Uncategorized")
                .Select(g => new PayeeCategoryRowViewModel
                {
                    CategoryName = g.Key,
                    Amount = g.Sum(t => -t.Amount),
                    Percentage = totalSpending > 0m ? Math.Round(g.Sum(t => -t.Amount) / totalSpending * 100m, 1) : 0m,
                    TransactionCount = g.Count(),
                    IsExpanded = false
                })
                .OrderByDescending(c => c.Amount)
                .ToList();

            foreach (var cat in categoryGroups)
            {
                if (populateTransactions)
                {
                    // The filter must reuse the same "Uncategorized" fallback as the grouping key,
                    // or uncategorised transactions would find no row.
                    var txns = payee
                        .Where(t => (t.CategoryName ?? "Uncategorized") == cat.CategoryName)
                        .OrderByDescending(t => t.Date)
                        .ThenByDescending(t => -t.Amount);
                    foreach (var t in txns)
                    {
                        string? accountName;
                        cat.Transactions.Add(new TransactionRowViewModel
                        {
                            Date = t.Date,
                            Payee = t.PayeeDisplayName ?? string.Empty,
                            Memo = t.Memo,
                            AccountName = accountNameById != null && accountNameById.TryGetValue(t.AccountId, out accountName) ? accountName : null,
                            Amount = -t.Amount
                        });
                    }
                }

                group.Categories.Add(cat);
            }

            result.Add(group);
            colorIndex++;
        }

        return result;
    }

    private static string NormalizePayee(string? payee)
    {
        // Null, empty and whitespace-only payees merge into a single "Unknown Payee" group.
        if (string.IsNullOrWhiteSpace(payee)) return "Unknown Payee";
        // Trimming lets names that differ only by surrounding spaces share one group; case still
        // keeps groups apart.
        return payee.Trim();
    }
}
