/*
 * Stamps every line of a settlement with an accrual date equal to its posting date, then groups
 * the dated lines into read-only lists keyed by fiscal year and fiscal month.
 */
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Services;

public class AccrualSplitter : IAccrualSplitter
{
    public void ApplyAccrualDates(Settlement settlement, bool enableSplitting)
    {
        ArgumentNullException.ThrowIfNull(settlement);

        foreach (var line in settlement.Lines)
        {
            line.SetAccrualDate(line.PostingDate);
        }
    }

    public IReadOnlyDictionary<(int FiscalYear, int FiscalPeriod), IReadOnlyList<SettlementLine>> GroupByFiscalPeriod(
        IEnumerable<SettlementLine> lines)
    {
        ArgumentNullException.ThrowIfNull(lines);

        // Lines with no accrual date are dropped, and each kept line must also carry FiscalYear
        // and FiscalMonth, or the nullable .Value throws InvalidOperationException.
        return lines
            .Where(l => l.AccrualDate.HasValue)
            .GroupBy(l => (l.FiscalYear!.Value, l.FiscalMonth!.Value))
            .ToDictionary(g => g.Key, g => (IReadOnlyList<SettlementLine>)g.ToList().AsReadOnly());
    }
}
