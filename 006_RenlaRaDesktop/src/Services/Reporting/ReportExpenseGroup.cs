namespace RenlaRa.Desktop.Services.Reporting;

/// <summary>
/// A group of line items (e.g., "Travel", "Meals") with a subtotal and optional comparison.
/// </summary>
public class ReportExpenseGroup
{
    public string GroupName { get; init; } = string.Empty;
    public List<ReportLineItem> Items { get; init; } = [];
    /// <summary>
    /// Recomputed on every read from the items; an empty group gives 0.
    /// </summary>
    public decimal Subtotal => Items.Sum(i => i.CurrentAmount);
    /// <summary>
    /// A comparison subtotal appears only when every item has a comparison amount, so a partial sum
    /// is never shown. An empty group gives 0, because All is true on an empty list.
    /// </summary>
    public decimal? ComparisonSubtotal => Items.All(i => i.ComparisonAmount.HasValue)
        ? Items.Sum(i => i.ComparisonAmount!.Value)
        : null;
}
