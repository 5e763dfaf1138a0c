/*
 * Holds stored totals for assets, liabilities and net worth, with splits by account type and
 * category; NetWorth is set when built, not computed here.
 */
using System.Collections.Generic;

namespace RenlaRa.Application.Accounts.DTOs;

public record AccountBalanceSummaryDto
{
    public decimal TotalAssets { get; init; }
    public decimal TotalLiabilities { get; init; }
    public decimal NetWorth { get; init; }
    public Dictionary<string, decimal> ByAccountType { get; init; } = new();
    public List<NetWorthCategoryDto> CategoryBreakdown { get; init; } = new();
}
