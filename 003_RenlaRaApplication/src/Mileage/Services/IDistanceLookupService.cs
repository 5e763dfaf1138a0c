namespace RenlaRa.Application.Mileage.Services;

/// <summary>
/// Result of a distance lookup, containing miles and duration.
/// </summary>
public record DistanceLookupResult(decimal Miles, string? DrivingTime);

/// <summary>
/// Service for looking up driving distance between two addresses.
/// </summary>
public interface IDistanceLookupService
{
    /// <summary>
    /// Gets driving distance and duration between two addresses.
    /// Returns null if lookup fails or API key is not configured.
    /// </summary>
    Task<DistanceLookupResult?> GetDrivingDistanceAsync(string origin, string destination, CancellationToken ct = default);
}
