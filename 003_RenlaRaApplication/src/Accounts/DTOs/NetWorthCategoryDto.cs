/*
 * One category row of a net-worth summary, with its account count and display icon and color.
 */
namespace RenlaRa.Application.Accounts.DTOs;

public record NetWorthCategoryDto
{
    public string Category { get; init; } = string.Empty;
    public decimal Assets { get; init; }
    public decimal Liabilities { get; init; }
    /// <summary>
    /// Computed on each read, so it tracks the two inputs: Assets 5000 and Liabilities 1200 give
    /// 3800.
    /// </summary>
    public decimal Net => Assets - Liabilities;
    public int AccountCount { get; init; }
    public string Icon { get; init; } = string.Empty;
    public string Color { get; init; } = string.Empty;
}
