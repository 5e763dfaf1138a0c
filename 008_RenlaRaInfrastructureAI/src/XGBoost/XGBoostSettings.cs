namespace RenlaRa.Infrastructure.AI.XGBoost;

/// <summary>
/// Settings bound from the "XGBoost" configuration section: where the local XGBoost
/// categorization service (part of the Python sidecar) listens.
/// </summary>
public class XGBoostSettings
{
    public const string SectionName = "XGBoost";

    public bool Enabled { get; set; } = true;

    public string ServiceUrl { get; set; } = "http://localhost:8100";

    public int TimeoutSeconds { get; set; } = 10;

    /// <summary>Predictions below this confidence are not suggested.</summary>
    public decimal MinConfidence { get; set; } = 0.60m;
}
