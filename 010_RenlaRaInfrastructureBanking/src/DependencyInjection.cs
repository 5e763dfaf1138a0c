/*
 * Registers the banking adapters, their options and the sync services with dependency injection,
 * through two overloads that differ only in whether SimpleFIN and Plaid can be switched off.
 * SimpleFIN and SnapTrade get typed HttpClients with the same retry and circuit-breaker handlers.
 * Plaid is added only when its bound options report themselves valid. Each adapter registered as
 * IBankConnectionAdapter joins the set of implementations the container hands out for that
 * interface.
 */
using System;
using System.Net.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application.Banking.Interfaces;
using RenlaRa.Application.Banking.Services;
using RenlaRa.Infrastructure.Banking.Plaid;
using RenlaRa.Infrastructure.Banking.SimpleFin;
using RenlaRa.Infrastructure.Banking.SnapTrade;
using Polly;
using Polly.Extensions.Http;

namespace RenlaRa.Infrastructure.Banking;

public static class DependencyInjection
{
    /// <summary>
    /// Retries requests that fail with a network error, a 5xx or 408 status, or 429, up to three
    /// times after waits of 2^attempt seconds (2, 4 and 8), so one call can spend about 14 seconds
    /// waiting across four attempts.
    /// </summary>
    private static IAsyncPolicy<HttpResponseMessage> GetRetryPolicy()
    {
        return HttpPolicyExtensions
            .HandleTransientHttpError()
            .OrResult(msg => msg.StatusCode == System.Net.HttpStatusCode.TooManyRequests)
            .WaitAndRetryAsync(
                retryCount: 3,
                sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)),
                onRetry: (outcome, timespan, retryAttempt, context) =>
                {
                });
    }

    /// <summary>
    /// Opens after five handled transient failures in a row and rejects calls for 30 seconds; 429
    /// responses are not counted here. Each call builds a new breaker, so the SimpleFIN and
    /// SnapTrade clients trip independently.
    /// </summary>
    private static IAsyncPolicy<HttpResponseMessage> GetCircuitBreakerPolicy()
    {
        return HttpPolicyExtensions
            .HandleTransientHttpError()
            .CircuitBreakerAsync(
                handledEventsAllowedBeforeBreaking: 5,
                durationOfBreak: TimeSpan.FromSeconds(30));
    }

    public static IServiceCollection AddBankingInfrastructure(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        services.Configure<SimpleFinOptions>(configuration.GetSection("Banking:SimpleFin"));

        // The retry handler is added first, so it is the outer one and every attempt passes
        // through the circuit breaker; the three-minute timeout covers the whole call including
        // retries.
        services.AddHttpClient<SimpleFinAdapter>(client =>
        {
            client.Timeout = TimeSpan.FromMinutes(3);
            client.DefaultRequestHeaders.Add("Accept", "application/json");
        })
        .AddPolicyHandler(GetRetryPolicy())
        .AddPolicyHandler(GetCircuitBreakerPolicy());

        // Resolves the typed SimpleFinAdapter from the container so this registration uses the
        // configured HttpClient pipeline.
        services.AddSingleton<IBankConnectionAdapter>(sp => sp.GetRequiredService<SimpleFinAdapter>());

        services.Configure<PlaidOptions>(configuration.GetSection("Banking:Plaid"));
        // Binding at registration time decides once, from the configuration as it stands now,
        // whether Plaid is added; a missing section yields null and skips it.
        var plaidOptions = configuration.GetSection("Banking:Plaid").Get<PlaidOptions>();
        if (plaidOptions?.IsValid == true)
        {
            services.AddSingleton<IBankConnectionAdapter, PlaidAdapter>();
        }

        services.AddSingleton<IBankConnectionFactory, BankConnectionFactory>();
        services.AddSingleton<IBankSyncService, BankSyncService>();

        services.Configure<SnapTradeOptions>(configuration.GetSection("Banking:SnapTrade"));
        // SnapTradeAdapter is registered only as a typed client, not as an IBankConnectionAdapter.
        services.AddHttpClient<SnapTradeAdapter>((client) =>
        {
            // Read inside the callback, so the timeout comes from configuration each time a client
            // is built; with no SnapTrade section it falls back to 60 seconds.
            var options = configuration.GetSection("Banking:SnapTrade").Get<SnapTradeOptions>();
            client.Timeout = TimeSpan.FromSeconds(options?.TimeoutSeconds ?? 60);
            client.DefaultRequestHeaders.Add("Accept", "application/json");
        })
        .AddPolicyHandler(GetRetryPolicy())
        .AddPolicyHandler(GetCircuitBreakerPolicy());

        return services;
    }

    /// <summary>
    /// Same registrations as the overload above, except SimpleFIN is added only when
    /// enableSimpleFIN is true and Plaid only when enablePlaid is true and its options are valid;
    /// the options sections are bound either way.
    /// </summary>
    public static IServiceCollection AddBankingInfrastructure(
        this IServiceCollection services,
        IConfiguration configuration,
        bool enableSimpleFIN,
        bool enablePlaid = true)
    {
        services.Configure<SimpleFinOptions>(configuration.GetSection("Banking:SimpleFin"));

        if (enableSimpleFIN)
        {
            services.AddHttpClient<SimpleFinAdapter>(client =>
            {
                client.Timeout = TimeSpan.FromMinutes(3);
                client.DefaultRequestHeaders.Add("Accept", "application/json");
            })
            .AddPolicyHandler(GetRetryPolicy())
            .AddPolicyHandler(GetCircuitBreakerPolicy());

            services.AddSingleton<IBankConnectionAdapter>(sp => sp.GetRequiredService<SimpleFinAdapter>());
        }

        services.Configure<PlaidOptions>(configuration.GetSection("Banking:Plaid"));
        if (enablePlaid)
        {
            var plaidOptions = configuration.GetSection("Banking:Plaid").Get<PlaidOptions>();
            if (plaidOptions?.IsValid == true)
            {
                services.AddSingleton<IBankConnectionAdapter, PlaidAdapter>();
            }
        }

        services.AddSingleton<IBankConnectionFactory, BankConnectionFactory>();
        services.AddSingleton<IBankSyncService, BankSyncService>();

        services.Configure<SnapTradeOptions>(configuration.GetSection("Banking:SnapTrade"));
        services.AddHttpClient<SnapTradeAdapter>((client) =>
        {
            var options = configuration.GetSection("Banking:SnapTrade").Get<SnapTradeOptions>();
            client.Timeout = TimeSpan.FromSeconds(options?.TimeoutSeconds ?? 60);
            client.DefaultRequestHeaders.Add("Accept", "application/json");
        })
        .AddPolicyHandler(GetRetryPolicy())
        .AddPolicyHandler(GetCircuitBreakerPolicy());

        return services;
    }
}
