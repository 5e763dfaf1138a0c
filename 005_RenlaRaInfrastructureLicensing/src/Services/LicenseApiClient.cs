using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RenlaRa.Infrastructure.Licensing.Configuration;
using RenlaRa.Infrastructure.Licensing.Models;

namespace RenlaRa.Infrastructure.Licensing.Services;

/// <summary>
/// Talks JSON to the license server at <see cref="LicensingOptions.ServerUrl"/>:
/// POST api/licenses/activate, api/licenses/checkin, api/licenses/deactivate; GET api/health.
/// A null answer means the server could not be reached (or no ServerUrl is set). The server's
/// license terms count only as carried by its certificate, a token in the signed key format that
/// <see cref="ILicenseKeyValidator"/> verifies; an approval without one is treated as a refusal.
/// </summary>
public sealed class LicenseApiClient : ILicenseApiClient
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly HttpClient _httpClient;
    private readonly ILicenseKeyValidator _validator;
    private readonly ILogger<LicenseApiClient> _logger;

    public LicenseApiClient(
        HttpClient httpClient,
        ILicenseKeyValidator validator,
        ILogger<LicenseApiClient> logger,
        IOptions<LicensingOptions> options)
    {
        _httpClient = httpClient;
        _validator = validator;
        _logger = logger;

        var serverUrl = options.Value.ServerUrl;
        if (Uri.TryCreate(serverUrl.EndsWith('/') ? serverUrl : serverUrl + "/", UriKind.Absolute, out var baseAddress)
            && (baseAddress.Scheme == Uri.UriSchemeHttp || baseAddress.Scheme == Uri.UriSchemeHttps))
        {
            _httpClient.BaseAddress = baseAddress;
        }
    }

    /// <inheritdoc />
    public async Task<ActivationResponse?> ActivateAsync(ActivationRequest request, CancellationToken cancellationToken = default)
    {
        var (status, body) = await PostAsync<ActivationResponse>("api/licenses/activate", request, cancellationToken);
        if (status is null || (body is null && (int)status >= 500))
            return null;

        if (body is null || !body.Success || !IsSuccess(status.Value))
        {
            var refusal = (body ?? new ActivationResponse()) with { Success = false };
            _logger.LogInformation("License server refused activation: {ErrorCode} {Message}", refusal.ErrorCode, refusal.Message);
            return refusal with { Message = refusal.Message ?? $"The license server refused the activation (HTTP {(int)status})." };
        }

        var certified = body.Certificate is null ? null : _validator.Validate(body.Certificate);
        if (certified is null)
        {
            _logger.LogWarning("License server approved activation without a valid certificate; refusing it");
            return new ActivationResponse
            {
                Success = false,
                Message = "The license server's answer carries no valid license certificate.",
                ErrorCode = "INVALID_CERTIFICATE"
            };
        }

        return body with { LicenseInfo = certified };
    }

    /// <inheritdoc />
    public async Task<CheckInResponse?> CheckInAsync(CheckInRequest request, CancellationToken cancellationToken = default)
    {
        var (status, body) = await PostAsync<CheckInResponse>("api/licenses/checkin", request, cancellationToken);
        if (body?.Revoked == true)
            return body;

        if (status is null || body is null || !IsSuccess(status.Value))
        {
            _logger.LogDebug("License check-in not confirmed (HTTP {Status})", (int?)status);
            return null;
        }

        // New terms only count when a valid certificate carries them.
        var certified = body.Certificate is null ? null : _validator.Validate(body.Certificate);
        return body with
        {
            Certificate = certified is null ? null : body.Certificate,
            LicenseInfo = certified
        };
    }

    /// <inheritdoc />
    public async Task<bool> DeactivateAsync(string licenseKey, string machineFingerprint, CancellationToken cancellationToken = default)
    {
        var (status, _) = await PostAsync<JsonElement?>(
            "api/licenses/deactivate", new { licenseKey, machineFingerprint }, cancellationToken);
        return status is not null && IsSuccess(status.Value);
    }

    /// <inheritdoc />
    public async Task<bool> IsServerReachableAsync(CancellationToken cancellationToken = default)
    {
        if (_httpClient.BaseAddress is null)
            return false;

        try
        {
            using var response = await _httpClient.GetAsync("api/health", cancellationToken);
            return response.IsSuccessStatusCode;
        }
        catch (Exception ex) when (IsUnreachable(ex, cancellationToken))
        {
            return false;
        }
    }

    /// <summary>
    /// Posts a JSON body. Status is null when the server could not be reached; the body is null
    /// when the answer is not JSON of the expected shape.
    /// </summary>
    private async Task<(System.Net.HttpStatusCode? Status, T? Body)> PostAsync<T>(
        string path, object request, CancellationToken cancellationToken)
    {
        if (_httpClient.BaseAddress is null)
        {
            _logger.LogDebug("No license server configured");
            return (null, default);
        }

        try
        {
            using var response = await _httpClient.PostAsJsonAsync(path, request, JsonOptions, cancellationToken);
            try
            {
                var body = await response.Content.ReadFromJsonAsync<T>(JsonOptions, cancellationToken);
                return (response.StatusCode, body);
            }
            catch (Exception ex) when (ex is JsonException or NotSupportedException)
            {
                return (response.StatusCode, default);
            }
        }
        catch (Exception ex) when (IsUnreachable(ex, cancellationToken))
        {
            _logger.LogWarning(ex, "License server unreachable at {Url}", _httpClient.BaseAddress);
            return (null, default);
        }
    }

    private static bool IsSuccess(System.Net.HttpStatusCode status) => (int)status is >= 200 and <= 299;

    // A timeout surfaces as TaskCanceledException without the caller's token being cancelled.
    private static bool IsUnreachable(Exception ex, CancellationToken cancellationToken) =>
        ex is HttpRequestException || (ex is TaskCanceledException && !cancellationToken.IsCancellationRequested);
}
