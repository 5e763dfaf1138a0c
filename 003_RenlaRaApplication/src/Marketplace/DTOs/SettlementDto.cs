/*
 * Immutable record describing one marketplace settlement period: its money totals, line counts,
 * status and import source, plus the owning account's name next to its Id.
 */
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.DTOs;

public record SettlementDto
{
    public Guid Id { get; init; }
    public Guid MarketplaceAccountId { get; init; }
    /// <summary>
    /// default! only silences nullable warnings, so the value is still null if an initializer omits
    /// it.
    /// </summary>
    public string MarketplaceAccountName { get; init; } = default!;
    public string? ExternalSettlementId { get; init; }
    public DateOnly PeriodStart { get; init; }
    public DateOnly PeriodEnd { get; init; }
    /// <summary>
    /// Nullable, unlike the period bounds, so a settlement can exist before any deposit date is
    /// recorded.
    /// </summary>
    public DateOnly? DepositDate { get; init; }
    public decimal GrossSales { get; init; }
    public decimal TotalFees { get; init; }
    public decimal TotalRefunds { get; init; }
    public decimal TotalTax { get; init; }
    public decimal NetPayout { get; init; }
    public string CurrencyCode { get; init; } = default!;
    public SettlementStatus Status { get; init; }
    public SettlementImportSource ImportSource { get; init; }
    public int LineCount { get; init; }
    public int UnmappedLineCount { get; init; }
    public DateTime CreatedAt { get; init; }
}
