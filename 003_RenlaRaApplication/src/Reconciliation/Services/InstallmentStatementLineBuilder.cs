/*
 * Turns installment purchases dated within a statement period into extra statement transactions
 * flagged as installments, numbered after the lines already parsed.
 */
using RenlaRa.Application.Import.DTOs;
using RenlaRa.Application.Reconciliation.Models;

namespace RenlaRa.Application.Reconciliation.Services;

public static class InstallmentStatementLineBuilder
{
    public static List<ParsedStatementTransaction> Build(
        IReadOnlyList<InstallmentPurchase>? installments,
        DateOnly? periodStart,
        DateOnly? periodEnd,
        bool negateStatementAmounts,
        int startIndex)
    {
        var results = new List<ParsedStatementTransaction>();

        // Missing installments or either period bound yields an empty list, not an error.
        if (installments == null || !periodStart.HasValue || !periodEnd.HasValue)
        {
            return results;
        }

        foreach (var inst in installments)
        {
            // Both bounds are inclusive, so a purchase dated on periodEnd is kept.
            if (inst.PurchaseDate < periodStart.Value || inst.PurchaseDate > periodEnd.Value)
            {
                continue;
            }

            var amount = negateStatementAmounts ? -inst.FullPrincipal : inst.FullPrincipal;

            results.Add(new ParsedStatementTransaction
            {
                Index = startIndex + results.Count,
                Date = inst.PurchaseDate,
                Description = inst.Description + " (Installment)",
                Amount = amount,
                Type = amount > 0 ? "credit" : "debit",
                RawLine = null,
                IsInstallment = true
            });
        }

        return results;
    }
}
