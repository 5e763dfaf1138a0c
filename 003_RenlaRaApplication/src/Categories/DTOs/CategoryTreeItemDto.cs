/*
 * Carries one category as a node of a display tree: its identity, look, flags, tax link and period
 * totals, with child nodes of the same record type in Children, which starts as an empty list.
 * Every property is init-only, so a node is filled in one object initializer.
 */
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Application.Categories.DTOs;

public record CategoryTreeItemDto
{
    public Guid Id { get; init; }
    public string Name { get; init; }
    public string FullPath { get; init; }
    public string Type { get; init; }
    public string UsageType { get; init; }
    public string Icon { get; init; }
    public string Color { get; init; }
    public bool IsSystem { get; init; }
    public bool IsHidden { get; init; }
    public Guid? TaxCategoryId { get; init; }
    /// <summary>
    /// Starts at 100 when the initializer leaves it out, while the other numbers start at zero.
    /// </summary>
    public decimal DeductiblePercent { get; init; } = 100m;
    public int Depth { get; init; }
    public bool HasChildren { get; init; }

    // Spending stats (expense) / Income stats (income)
    public int TransactionCount { get; init; }
    public decimal AllTime { get; init; }
    public decimal YearToDate { get; init; }
    public decimal ThisMonth { get; init; }
    public decimal LastMonth { get; init; }
    public decimal ThisQuarter { get; init; }
    public decimal LastQuarter { get; init; }
    public decimal Last30Days { get; init; }
    public decimal Last60Days { get; init; }
    public decimal Last90Days { get; init; }

    public IReadOnlyList<CategoryTreeItemDto> Children { get; init; } = [];
}
