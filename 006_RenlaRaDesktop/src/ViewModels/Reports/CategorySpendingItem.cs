/*
 * Holds one category's spending figures for a report: amount, percentage share, display color and
 * icon, with child rows nested under Subcategories.
 */
using System.Collections.Generic;

namespace RenlaRa.Desktop.ViewModels.Reports;

public class CategorySpendingItem
{
    public string CategoryName { get; init; } = string.Empty;
    public string Color { get; init; } = "#64748B";
    public decimal Amount { get; init; }
    public decimal Percentage { get; init; }
    public string? ParentCategory { get; init; }
    public string? Icon { get; init; }
    public List<CategorySpendingItem> Subcategories { get; init; } = new();
}
