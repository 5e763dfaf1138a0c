/*
 * Holds the results of a marketplace health check for a report document. The root object carries
 * the check time plus lists of per-check scores, clearing balances, settlement gaps, fee anomalies
 * and unmatched settlements, all set only at creation.
 */
namespace RenlaRa.Desktop.Services.Reporting.Documents;

public class MarketplaceHealthCheckReportData
{
    public DateTime CheckedAt { get; init; }
    /// <summary>
    /// Every list starts empty rather than null, so a section with no findings still gives an empty
    /// collection that can be looped over.
    /// </summary>
    public List<HealthCheckScoreData> Scores { get; init; } = new();
    public List<ClearingBalanceData> ClearingBalances { get; init; } = new();
    public List<SettlementGapData> SettlementGaps { get; init; } = new();
    public List<FeeAnomalyData> FeeAnomalies { get; init; } = new();
    public List<UnmatchedSettlementData> UnmatchedSettlements { get; init; } = new();
}

public class HealthCheckScoreData
{
    public string CheckName { get; init; } = string.Empty;
    /// <summary>
    /// Defaults to "green" when no status is given at creation.
    /// </summary>
    public string Status { get; init; } = "green";
    public string Summary { get; init; } = string.Empty;
}

public class ClearingBalanceData
{
    public string AccountName { get; init; } = string.Empty;
    public decimal Balance { get; init; }
}

public class SettlementGapData
{
    public string PlatformName { get; init; } = string.Empty;
    /// <summary>
    /// Defaults to "ok" when no status is given.
    /// </summary>
    public string Status { get; init; } = "ok";
    public double AvgIntervalDays { get; init; }
    /// <summary>
    /// Nullable, so a platform with no received date can still be listed; DaysSinceLast is zero
    /// when not set.
    /// </summary>
    public DateOnly? LastReceived { get; init; }
    public int DaysSinceLast { get; init; }
}

public class FeeAnomalyData
{
    public string SettlementId { get; init; } = string.Empty;
    public DateOnly? DepositDate { get; init; }
    public decimal FeeRatio { get; init; }
    public decimal AverageRatio { get; init; }
    public decimal Deviation { get; init; }
}

public class UnmatchedSettlementData
{
    public string SettlementId { get; init; } = string.Empty;
    public DateOnly? DepositDate { get; init; }
    public string AccountName { get; init; } = string.Empty;
    public decimal NetPayout { get; init; }
}
