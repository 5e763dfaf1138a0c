using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Http;
using RenlaRa.Infrastructure.Licensing.Configuration;
using RenlaRa.Infrastructure.Licensing.Services;
using Polly;
using Polly.Extensions.Http;
using System.Net;

namespace RenlaRa.Infrastructure.Licensing;

/// <summary>
/// Extension methods for registering licensing services
/// </summary>
public static class DependencyInjection
{
    /// <summary>
    /// Creates a retry policy for transient HTTP errors and 429 responses.
    /// Uses exponential backoff: 2s, 4s, 8s between retries.
    /// </summary>
    private static IAsyncPolicy<HttpResponseMessage> GetRetryPolicy()
    {
        // Only transient failures (5xx, 408, network errors) and 429 are retried, so four attempts
        // at most; Math.Pow(2, n) for attempts 1 to 3 gives the 2s, 4s, 8s waits. The onRetry
        // callback does nothing.
        return HttpPolicyExtensions
            .HandleTransientHttpError()
            .OrResult(msg => msg.StatusCode == HttpStatusCode.TooManyRequests)
            .WaitAndRetryAsync(
                retryCount: 3,
                sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)),
                onRetry: (outcome, timespan, retryAttempt, context) =>
                {
                });
    }

    /// <summary>
    /// Adds licensing services to the dependency injection container
    /// </summary>
    /// <param name="services">Service collection</param>
    /// <param name="configuration">Configuration</param>
    /// <returns>The updated service collection</returns>
    public static IServiceCollection AddLicensing(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        // Bind configuration
        services.Configure<Configuration.LicensingOptions>(
            configuration.GetSection("Licensing"));

        // Validator, machine identifier, and license store
        services.AddSingleton<ILicenseKeyValidator, LicenseKeyValidator>();
        // Everything here is a singleton, so each must be safe to share across threads for the
        // app's lifetime.
        services.AddSingleton<IMachineIdentifier, MachineIdentifier>();
        services.AddSingleton<ILicenseStore, LicenseStore>();

        // Register domain services
        services.AddSingleton<ILicenseService, LicenseService>();
        services.AddSingleton<IFeatureGateService, FeatureGateService>();

        // HttpClient for license API with Polly resilience
        var licensingOptions = configuration
            .GetSection("Licensing")
            .Get<LicensingOptions>();

        // This reads the section directly because IOptions is not built yet; a missing section or
        // null options falls back to 30 seconds.
        var timeout = TimeSpan.FromSeconds(licensingOptions?.HttpTimeoutSeconds ?? 30);

        services.AddHttpClient<ILicenseApiClient, LicenseApiClient>(client =>
        {
            // The client timeout sits outside the retry handler, so it caps all attempts plus
            // backoff together. With the 30 second default, 2+4+8 = 14s of waiting leaves about
            // 16s for the requests themselves.
            client.Timeout = timeout;
            client.DefaultRequestHeaders.Add("Accept", "application/json");
            client.DefaultRequestHeaders.Add("User-Agent", "RenlaRa-Desktop/1.0");
        })
        .AddPolicyHandler(GetRetryPolicy());

        return services;
    }
}
