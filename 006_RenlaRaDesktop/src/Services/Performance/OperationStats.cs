namespace RenlaRa.Desktop.Services.Performance;

/// <summary>
/// Statistics for a specific operation type.
/// </summary>
public class OperationStats
{
    /// <summary>
    /// Name of the operation.
    /// </summary>
    public string OperationName { get; set; } = string.Empty;

    /// <summary>
    /// Number of samples collected.
    /// </summary>
    public int SampleCount { get; set; }

    /// <summary>
    /// Minimum duration observed.
    /// </summary>
    public TimeSpan Min { get; set; }

    /// <summary>
    /// Maximum duration observed.
    /// </summary>
    public TimeSpan Max { get; set; }

    /// <summary>
    /// Average (mean) duration.
    /// </summary>
    public TimeSpan Average { get; set; }

    /// <summary>
    /// Median duration.
    /// </summary>
    public TimeSpan Median { get; set; }

    /// <summary>
    /// 95th percentile duration.
    /// </summary>
    public TimeSpan P95 { get; set; }
}
