/*
 * Holds one tax category's display values as init-only properties, and derives whether its
 * deduction is partial plus a note for that case.
 */
namespace RenlaRa.Desktop.ViewModels.Reports;

/// <summary>
/// A pre-formatted tax category row for display.
/// </summary>
public class TaxCategoryRow
{
    public string CategoryName { get; init; } = string.Empty;
    public decimal Amount { get; init; }
    public decimal RawAmount { get; init; }
    public decimal Percentage { get; init; }
    public int TransactionCount { get; init; }
    public decimal DeductiblePercent { get; init; } = 100m;
    public string? ScheduleCLine { get; init; }

    public bool HasPartialDeduction => DeductiblePercent < 100m;
    /// <summary>
    /// A DeductiblePercent of 50 gives "(50% deductible)"; the default 100 gives an empty string.
    /// </summary>
    public string DeductionNote => HasPartialDeduction
        ? $"({DeductiblePercent:G}% deductible)"
        : string.Empty;
}
