using RenlaRa.Application.AI.Queries.GetHardwareCapabilities;

namespace RenlaRa.Application.AI.Interfaces;

/// <summary>
/// Service for detecting system hardware capabilities for AI feature recommendations.
/// </summary>
public interface IHardwareDetectionService
{
    /// <summary>
    /// Gets hardware capabilities, using cached values if available.
    /// </summary>
    HardwareCapabilitiesDto GetCapabilities();

    /// <summary>
    /// Invalidates the cached capabilities, forcing a fresh detection on next call.
    /// </summary>
    void InvalidateCache();
}
