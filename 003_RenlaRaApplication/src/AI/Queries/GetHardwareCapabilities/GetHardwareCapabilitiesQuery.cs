/*
 * Defines a parameterless MediatR request and the immutable record it returns: processor, memory
 * and GPU figures plus recommended settings and estimates, which the handler gets from a hardware
 * detection service.
 */
using MediatR;

namespace RenlaRa.Application.AI.Queries.GetHardwareCapabilities;

/// <summary>
/// Query to get detected hardware capabilities and AI recommendations.
/// </summary>
public record GetHardwareCapabilitiesQuery : IRequest<HardwareCapabilitiesDto>;

public record HardwareCapabilitiesDto
{
    public string ProcessorName { get; init; } = "Unknown";

    public int ProcessorCount { get; init; }

    public int TotalSystemMemoryMB { get; init; }

    // GPU

    public bool HasGpuAcceleration { get; init; }

    /// <summary>
    /// Defaults to "CPU", which pairs with HasGpuAcceleration's default of false.
    /// </summary>
    public string GpuBackend { get; init; } = "CPU";

    public int GpuDeviceCount { get; init; }

    public int TotalGpuMemoryMB { get; init; }

    /// <summary>
    /// Defaults to an empty array, so callers can enumerate it without a null check.
    /// </summary>
    public IReadOnlyList<string> GpuDeviceNames { get; init; } = Array.Empty<string>();

    // Recommendations

    public int RecommendedGpuLayers { get; init; }

    public int RecommendedContextSize { get; init; }

    public string RecommendedMaxModelSize { get; init; } = "3B";

    public int EstimatedTokensPerSecond { get; init; }

    public string EstimatedTimePerTransaction { get; init; } = "Unknown";

    /// <summary>
    /// Unlike the other strings, this one is nullable, so "no warning" is null rather than empty.
    /// </summary>
    public string? PerformanceWarning { get; init; }

    public string Summary { get; init; } = "";
}
