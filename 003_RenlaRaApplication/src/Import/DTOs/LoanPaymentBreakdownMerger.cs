/*
 * Folds principal-only loan payment rows into the primary payment row for the same date. Rows are
 * grouped by PaymentDate in ascending order. Within each date, rows with zero interest and zero
 * escrow are treated as split rows, and their totals and principal are added to the first other
 * row. Dates with no other row keep their split rows unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenlaRa.Application.Import.DTOs;

public static class LoanPaymentBreakdownMerger
{
    public static IReadOnlyList<LoanStatementPaymentBreakdown> Merge(IEnumerable<LoanStatementPaymentBreakdown>? breakdowns)
    {
        // Null and empty input both give an empty list rather than null.
        if (breakdowns is null)
            return Array.Empty<LoanStatementPaymentBreakdown>();

        var items = breakdowns.ToList();
        if (items.Count == 0)
            return Array.Empty<LoanStatementPaymentBreakdown>();

        var merged = new List<LoanStatementPaymentBreakdown>();

        var byDate = items.GroupBy(b => b.PaymentDate).OrderBy(g => g.Key);
        foreach (var dateGroup in byDate)
        {
            // Both lists keep input order within the date. Example: a full row with total 500 and
            // principal 300 plus a split row with total 100 and principal 100 merge into total 600
            // and principal 400.
            var fullRows = dateGroup.Where(b => !IsPrincipalOnly(b)).ToList();
            var splitRows = dateGroup.Where(IsPrincipalOnly).ToList();

            if (fullRows.Count == 0)
            {
                // No primary row on this date — keep split rows as-is.
                merged.AddRange(splitRows);
                continue;
            }

            var primary = fullRows[0];
            if (splitRows.Count > 0)
            {
                primary = primary with
                {
                    TotalPayment = primary.TotalPayment + splitRows.Sum(b => b.TotalPayment),
                    PrincipalPortion = primary.PrincipalPortion + splitRows.Sum(b => b.PrincipalPortion)
                };
            }

            merged.Add(primary);
            // Any further full rows on the date are kept unchanged, and no split amounts go to
            // them.
            merged.AddRange(fullRows.Skip(1));
        }

        return merged;
    }

    /// <summary>
    /// A row whose amounts are all zero also counts as principal-only.
    /// </summary>
    private static bool IsPrincipalOnly(LoanStatementPaymentBreakdown b) =>
        b.InterestPortion == 0m && b.EscrowPortion == 0m;
}
