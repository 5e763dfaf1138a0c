using MediatR;
using RenlaRa.Application.Marketplace.DTOs;

namespace RenlaRa.Application.Marketplace.Queries.GetHealthCheck;

/// <summary>
/// Query for the Daily Digest dashboard card. Runs all 6 lightweight checks and returns
/// per-check health scores.
/// </summary>
public record GetHealthCheckQuery : IRequest<GetHealthCheckResult>;

/// <summary>
/// Result containing the health check score plus raw detail lists needed by the
/// Daily Digest dashboard card and the Actionable Health Check details page.
/// </summary>
public record GetHealthCheckResult
{
    /// <summary>Aggregated health check score.</summary>
    public HealthCheckResultDto Result { get; init; } = new();

    /// <summary>Clearing account balance details (for the details page).</summary>
    public IReadOnlyList<ClearingAccountBalanceDto> ClearingBalances { get; init; } = [];

    /// <summary>Raw unmapped fee count (for category links).</summary>
    public int UnmappedFeeCount { get; init; }

    /// <summary>Raw uncategorized reimbursements (for category links).</summary>
    public IReadOnlyList<FbaReimbursementDto> UncategorizedReimbursements { get; init; } = [];

    /// <summary>Raw settlement gaps (for re-check + apply).</summary>
    public IReadOnlyList<SettlementGapDto> SettlementGaps { get; init; } = [];

    /// <summary>Raw unmatched settlements (for GetSettlementById navigation).</summary>
    public IReadOnlyList<ReconciliationStatusDto> UnmatchedSettlements { get; init; } = [];

    /// <summary>Raw fee anomalies (for re-check + history navigation).</summary>
    public IReadOnlyList<FeeAnomalyDto> FeeAnomalies { get; init; } = [];
}
