/*
 * Works out which transactions to deselect so that the selected total equals a target, working in
 * whole cents. FindOptimalSelection converts every amount to cents and computes how far the total
 * is from the target. It then looks for one transaction, then two, then three whose cents add up
 * to that difference. The first stage that succeeds passes its set through
 * PreferDeselectionOfLatestDates, which swaps each chosen item for a later-dated item of the same
 * amount where one exists. If no combination of up to three fits, the result asks for manual
 * balancing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenlaRa.Desktop.Services.Reconciliation;

public static class ReconciliationAutoBalanceService
{
    public static AutoBalanceResult FindOptimalSelection(
        IReadOnlyList<(Guid Id, decimal Amount, DateOnly Date)> transactions,
        decimal target)
    {
        // An empty list is reported as already balanced whatever the target is.
        if (transactions.Count == 0)
        {
            return new AutoBalanceResult { IsBalanced = true, Strategy = "AlreadyBalanced" };
        }

        // Amounts are converted once to cents, so every later comparison and dictionary lookup is
        // exact integer arithmetic.
        var txCents = new (Guid Id, long Cents, DateOnly Date)[transactions.Count];
        long totalCents = 0;
        for (int i = 0; i < transactions.Count; i++)
        {
            var cents = DecimalToCents(transactions[i].Amount);
            txCents[i] = (transactions[i].Id, cents, transactions[i].Date);
            totalCents += cents;
        }

        var targetCents = DecimalToCents(target);
        // This is what the deselected items must sum to. A total of 10,000 cents and a target of
        // 9,250 give 750, so dropping 750 cents of transactions balances the selection.
        var difference = totalCents - targetCents;

        if (difference == 0)
        {
            return new AutoBalanceResult { IsBalanced = true, Strategy = "AlreadyBalanced" };
        }

        // 1. Single match
        int singleIndex = -1;
        for (int i = 0; i < txCents.Length; i++)
        {
            if (txCents[i].Cents == difference)
            {
                // When several transactions equal the difference, the latest date wins. Equal
                // dates keep the earliest index because the comparison is strict.
                if (singleIndex == -1 || txCents[i].Date > txCents[singleIndex].Date)
                {
                    singleIndex = i;
                }
            }
        }

        if (singleIndex >= 0)
        {
            return PreferDeselectionOfLatestDates(
                new AutoBalanceResult
                {
                    IsBalanced = true,
                    TransactionIdsToDeselect = new HashSet<Guid> { txCents[singleIndex].Id },
                    Strategy = "Single",
                }, 
                txCents);
        }

        // 2. Pair match
        var centsToIndices = new Dictionary<long, List<int>>();
        // Index lists come out in ascending order, and both the pair search and the triple search
        // use this map.
        for (int i = 0; i < txCents.Length; i++)
        {
            if (!centsToIndices.TryGetValue(txCents[i].Cents, out var list))
            {
                list = new List<int>();
                centsToIndices[txCents[i].Cents] = list;
            }

            list.Add(i);
        }

        (int, int)? bestPair = null;
        DateOnly maxDate = DateOnly.MinValue;

        for (int i = 0; i < txCents.Length; i++)
        {
            // With a difference of 750 and an amount of 500, the lookup is for 250. Requiring j >
            // i stops an item pairing with itself and visits each pair once.
            var remaining = difference - txCents[i].Cents;
            if (centsToIndices.TryGetValue(remaining, out var matchingIndices))
            {
                foreach (var j in matchingIndices)
                {
                    if (j > i)
                    {
                        var pairMaxDate = txCents[i].Date > txCents[j].Date ? txCents[i].Date : txCents[j].Date;
                        // The pair whose later date is the latest is kept; ties keep the first
                        // pair found.
                        if (!bestPair.HasValue || pairMaxDate > maxDate)
                        {
                            bestPair = (i, j);
                            maxDate = pairMaxDate;
                        }
                    }
                }
            }
        }

        if (bestPair.HasValue)
        {
            var (i, j) = bestPair.Value;
            return PreferDeselectionOfLatestDates(
                new AutoBalanceResult
                {
                    IsBalanced = true,
                    TransactionIdsToDeselect = new HashSet<Guid> { txCents[i].Id, txCents[j].Id },
                    Strategy = "Pair",
                }, 
                txCents);
        }

        // 3. Triple match
        if (txCents.Length >= 3)
        {
            // The first triple found in index order is returned at once, with no date preference
            // before the swap step. Each i,j pair needs only one lookup for the third item.
            for (int i = 0; i < txCents.Length - 2; i++)
            {
                for (int j = i + 1; j < txCents.Length - 1; j++)
                {
                    var partialSum = txCents[i].Cents + txCents[j].Cents;
                    var remaining = difference - partialSum;

                    if (centsToIndices.TryGetValue(remaining, out var thirdIndices))
                    {
                        foreach (var k in thirdIndices)
                        {
                            if (k > j)
                            {
                                return PreferDeselectionOfLatestDates(
                                    new AutoBalanceResult
                                    {
                                        IsBalanced = true,
                                        TransactionIdsToDeselect = new HashSet<Guid> { txCents[i].Id, txCents[j].Id, txCents[k].Id },
                                        Strategy = "Triple",
                                    }, 
                                    txCents);
                            }
                        }
                    }
                }
            }
        }

        return new AutoBalanceResult
        {
            IsBalanced = false,
            Strategy = "Manual",
        };
    }

    /// <summary>
    /// Swapping a deselected item for a still-selected one with identical cents leaves the sum
    /// unchanged. For example, if a 750-cent item dated day 1 was chosen and another 750-cent item
    /// dated day 9 is still selected, the day 9 item is deselected instead.
    /// </summary>
    private static AutoBalanceResult PreferDeselectionOfLatestDates(
        AutoBalanceResult result,
        (Guid Id, long Cents, DateOnly Date)[] txCents)
    {
        if (!result.IsBalanced || result.TransactionIdsToDeselect.Count == 0)
        {
            return result;
        }

        var deselectedIds = new HashSet<Guid>(result.TransactionIdsToDeselect);
        bool changed = false;

        var originalDeselectedList = txCents
            .Where(t => deselectedIds.Contains(t.Id))
            .ToList();

        // Items already swapped in are in the set and so cannot be picked again as later
        // candidates.
        foreach (var deselectedTx in originalDeselectedList)
        {
            // Find a selected transaction with the same amount that is later than the deselected one
            var later = txCents
                .Where(t => !deselectedIds.Contains(t.Id) && t.Cents == deselectedTx.Cents && t.Date > deselectedTx.Date)
                .OrderByDescending(t => t.Date)
                .FirstOrDefault();

            if (later.Id != Guid.Empty)
            {
                deselectedIds.Remove(deselectedTx.Id);
                deselectedIds.Add(later.Id);
                changed = true;
            }
        }

        if (!changed)
        {
            return result;
        }

        return result with { TransactionIdsToDeselect = deselectedIds };
    }

    private static long DecimalToCents(decimal amount)
    {
        // Rounds to the nearest cent with halves away from zero: 12.345 becomes 1235 and -12.345
        // becomes -1235.
        return (long)Math.Round(amount * 100, MidpointRounding.AwayFromZero);
    }
}
