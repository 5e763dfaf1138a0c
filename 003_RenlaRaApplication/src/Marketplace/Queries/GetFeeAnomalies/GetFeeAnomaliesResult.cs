using RenlaRa.Application.Marketplace.DTOs;

namespace RenlaRa.Application.Marketplace.Queries.GetFeeAnomalies;

/// <summary>
/// Result containing the list of detected fee anomalies.
/// </summary>
public record GetFeeAnomaliesResult
{
    /// <summary>
    /// List of detected anomalies.
    /// </summary>
    public IReadOnlyList<FeeAnomalyDto> Anomalies { get; init; } = Array.Empty<FeeAnomalyDto>();
}
