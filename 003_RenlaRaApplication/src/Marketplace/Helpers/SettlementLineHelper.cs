using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Helpers;

/// <summary>
/// Picks the settlement lines that belong to a reporting period.
/// </summary>
internal static class SettlementLineHelper
{
    public static List<SettlementLine> GetLines(
        IEnumerable<Settlement> settlements,
        MarketplaceDateMode dateMode,
        DateOnly periodStart,
        DateOnly periodEnd)
    {
        // Deferred until ToList, so the date filter below runs in the same single pass.
        var allLines = settlements.SelectMany(s => s.Lines);

        // Only sale-date mode filters by posting date, with both period ends inclusive; in
        // every other mode all lines of the given settlements are returned unfiltered, so choosing
        // settlements decides the period.
        if (dateMode == MarketplaceDateMode.SaleDate)
            allLines = allLines.Where(l => l.PostingDate >= periodStart && l.PostingDate <= periodEnd);

        return allLines.ToList();
    }
}
