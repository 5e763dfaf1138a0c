/*
 * Fetches driving distance and travel time between two free-text addresses from the Google Maps
 * Distance Matrix web service. The public method screens out blank input and a missing key. The
 * private method then sends one GET, parses the JSON reply and turns the first origin-destination
 * element into miles and a duration string. Every failure path, exceptions included, ends in null.
 */
using System.Text.Json;

namespace RenlaRa.Application.Mileage.Services;

/// <summary>
/// Looks up driving distance using Google Maps Distance Matrix API.
/// </summary>
public class DistanceLookupService : IDistanceLookupService
{
    private readonly HttpClient _httpClient;
    private readonly string _googleMapsApiKey;

    public DistanceLookupService(HttpClient httpClient, string googleMapsApiKey)
    {
        _httpClient = httpClient;
        _googleMapsApiKey = googleMapsApiKey;
    }

    public async Task<DistanceLookupResult?> GetDrivingDistanceAsync(string origin, string destination, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(origin) || string.IsNullOrWhiteSpace(destination))
            return null;

        if (string.IsNullOrWhiteSpace(_googleMapsApiKey))
            return null;

        return await GetDistanceFromGoogleMapsAsync(origin, destination, ct);
    }

    private async Task<DistanceLookupResult?> GetDistanceFromGoogleMapsAsync(string origin, string destination, CancellationToken ct)
    {
        try
        {
            // units=imperial only changes the text the API returns; miles are computed below from
            // the meter value.
            // The path is relative: the client's BaseAddress, set from the caller's settings, names
            // the distance service host.
            var url = $"maps/api/distancematrix/json" +
                      $"?origins={Uri.EscapeDataString(origin)}&destinations={Uri.EscapeDataString(destination)}&units=imperial" +
                      $"&key={_googleMapsApiKey}";

            var response = await _httpClient.GetAsync(url, ct);
            response.EnsureSuccessStatusCode();

            var json = await response.Content.ReadAsStringAsync(ct);
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;

            // The top-level status covers the whole request, while the element status below covers
            // the single origin-destination pair.
            if (root.GetProperty("status").GetString() != "OK")
                return null;

            var rows = root.GetProperty("rows");
            // Only one origin and one destination are sent, so only rows[0].elements[0] is read.
            var elements = rows[0].GetProperty("elements");

            var element = elements[0];
            if (element.GetProperty("status").GetString() != "OK")
                return null;

            var distanceValue = element.GetProperty("distance").GetProperty("value").GetInt32(); // meters
            // Meters convert at 1609.344 per mile and are rounded to one decimal with banker's
            // rounding, so 16093 m gives 9.9997… and becomes 10.0.
            var miles = Math.Round((decimal)distanceValue / 1609.344m, 1);

            string? duration = null;
            // The duration is optional, so an element without duration text yields a null driving
            // time.
            if (element.TryGetProperty("duration", out var durationProp) &&
                durationProp.TryGetProperty("text", out var durationText))
            {
                duration = durationText.GetString();
            }

            return new DistanceLookupResult(miles, duration);
        }
        catch
        {
            // Network, HTTP status, JSON shape and cancellation errors are all swallowed here and
            // reported as null.
            return null;
        }
    }
}
