using MediatR;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Application.Marketplace.Services;

namespace RenlaRa.Application.Marketplace.Queries.Get1099KReconciliation;

/// <summary>
/// Result of the 1099-K reconciliation query, containing the combined reconciliation,
/// per-platform breakdown, sales tax summary, and mapped Schedule C lines.
/// </summary>
public record Get1099KReconciliationResult
{
    /// <summary>Gets the combined 1099-K reconciliation across all platforms.</summary>
    public TaxReconciliation1099KDto Combined { get; init; } = new();

    /// <summary>Gets the per-platform tax breakdown.</summary>
    public IReadOnlyList<PlatformTax1099KBreakdownDto> PerPlatform { get; init; } = [];

    /// <summary>Gets the state-level sales tax summary.</summary>
    public IReadOnlyList<SalesTaxSummaryDto> SalesTaxByState { get; init; } = [];

    /// <summary>Gets the Schedule C line mappings.</summary>
    public IReadOnlyList<ScheduleCLineDto> ScheduleCLines { get; init; } = [];
}
