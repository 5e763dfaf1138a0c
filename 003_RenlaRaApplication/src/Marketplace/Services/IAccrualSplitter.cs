using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Services;

/// <summary>
/// Service for determining accrual basis fiscal period for marketplace transactions.
/// </summary>
public interface IAccrualSplitter
{
    /// <summary>
    /// Applies accrual date logic to settlement lines.
    /// Sets AccrualPeriodStart/End for each line based on settlement period,
    /// maps to fiscal years, flags multi-year periods, and sets DeferredExpenseMarker.
    /// </summary>
    /// <param name="settlement">Settlement to process.</param>
    /// <param name="enableSplitting">Whether to enable date range splitting (false = use settlement period only).</param>
    void ApplyAccrualDates(Settlement settlement, bool enableSplitting);

    /// <summary>
    /// Groups settlement lines by their fiscal period.
    /// Useful for generating fiscal-year-aware reports.
    /// </summary>
    /// <param name="lines">Settlement lines to group.</param>
    /// <returns>Dictionary of fiscal year/period to lines.</returns>
    IReadOnlyDictionary<(int FiscalYear, int FiscalPeriod), IReadOnlyList<SettlementLine>> GroupByFiscalPeriod(
        IEnumerable<SettlementLine> lines);
}
