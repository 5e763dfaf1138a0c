/*
 * Declares one asynchronous lookup of a driving distance between two place strings.
 */
namespace RenlaRa.Application.Mileage.Services;

public interface IDistanceLookupService
{
    Task<DistanceLookupResult> GetDrivingDistanceAsync(string origin, string destination, CancellationToken ct = default);
}
