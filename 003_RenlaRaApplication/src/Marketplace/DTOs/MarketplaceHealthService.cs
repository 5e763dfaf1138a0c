using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.DTOs;

/// <summary>
/// Platform-specific 1099-K breakdown showing where funds were actually received.
/// </summary>
public record PlatformTax1099KBreakdownDto
{
    public string PlatformName { get; init; } = string.Empty;
    public MarketplacePlatform Platform { get; init; }
    /// <summary>Gross amount reported on 1099-K from this platform (before fees).</summary>
    public decimal Gross1099K { get; init; }
    /// <summary>Platform fees.</summary>
    public decimal Fees { get; init; }
    /// <summary>Refunds issued.</summary>
    public decimal Refunds { get; init; }
    /// <summary>Tax collected from buyers on behalf of this platform.</summary>
    public decimal TaxCollected { get; init; }
    /// <summary>Net revenue after fees, refunds, and tax.</summary>
    public decimal NetRevenue { get; init; }
}

/// <summary>
/// State-level sales tax nexus summary across all platforms.
/// Identifies which states have meaningful transaction volume
/// and which platform is collecting tax for each state.
/// </summary>
public record SalesTaxSummaryDto
{
    /// <summary>
    /// Has no initializer, unlike the other string properties here, so State is null unless the
    /// creator sets it.
    /// </summary>
    public string State { get; init; }
    public decimal AmazonTax { get; init; }
    public decimal ShopifyTax { get; init; }
    public decimal EtsyTax { get; init; }
    public decimal EBayTax { get; init; }
    /// <summary>
    /// Nothing in this record ties TotalTax to the four platform columns; whoever builds the record
    /// decides whether it equals their sum.
    /// </summary>
    public decimal TotalTax { get; init; }
    /// <summary>Whether this state has buyer-level data (addresses) for validation.</summary>
    public bool HasStateDetail { get; init; }
}

/// <summary>
/// Daily health check score for a specific compliance risk area.
/// </summary>
public record HealthCheckScoreDto
{
    public string CheckName { get; init; } = string.Empty;
    /// <summary>"green" (no issues), "yellow" (minor warning), "red" (action needed).</summary>
    public string Status { get; init; } = "green";
    public string Summary { get; init; } = string.Empty;
    /// <summary>
    /// Defaults to true, so a score counts as backed by data unless the check clears it;
    /// SettlementGapDto's flag defaults to false instead.
    /// </summary>
    public bool HasSufficientData { get; init; } = true;
}

/// <summary>
/// Result of the daily marketplace tax compliance health check.
/// </summary>
public record HealthCheckResultDto
{
    /// <summary>
    /// Defaults to an empty list, never null, so a result built with no checks can still be
    /// enumerated.
    /// </summary>
    public IReadOnlyList<HealthCheckScoreDto> Scores { get; init; } = [];
    /// <summary>
    /// Holds a count the creator supplies and is not computed from Scores; keep it no greater than
    /// TotalChecks.
    /// </summary>
    public int HealthyCount { get; init; }
    public int TotalChecks { get; init; }
    public DateTime CheckedAt { get; init; }
}

/// <summary>
/// Platform settlement cadence gap — detects stale settlement intervals
/// that could indicate missed or delayed payouts.
/// </summary>
public record SettlementGapDto
{
    public string PlatformName { get; init; } = string.Empty;
    public MarketplacePlatform Platform { get; init; }
    /// <summary>Average days between settlement periods.</summary>
    public double AverageIntervalDays { get; init; }
    /// <summary>Date of last settlement received.</summary>
    public DateOnly? LastReceived { get; init; }
    /// <summary>Days since last settlement received.</summary>
    public int DaysSinceLast { get; init; }
    /// <summary>"ok" (within normal cadence), "warning" (missing expected date), "alert" (overdue).</summary>
    public string Status { get; init; } = "ok";
    public bool HasSufficientData { get; init; }
}
