using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application.Banking.Matching.Handlers;
using RenlaRa.Application.Banking.Services;

namespace RenlaRa.Application.Banking.Matching;

/// <summary>
/// Dependency injection extensions for transfer matching services.
/// </summary>
public static class TransferMatchingDependencyInjection
{
    /// <summary>
    /// Adds transfer matching handlers and services to the service collection.
    /// </summary>
    public static IServiceCollection AddTransferMatching(this IServiceCollection services)
    {
        // Register handlers in order of priority (highest to lowest)
        services.AddScoped<ITransferMatchHandler, HistoricalPatternHandler>();
        // Every handler is registered under the same interface, so resolving IEnumerable of
        // ITransferMatchHandler yields them in registration order; moving a line here changes the
        // priority order the handlers are given in.
        services.AddScoped<ITransferMatchHandler, ExactAmountDateHandler>();
        services.AddScoped<ITransferMatchHandler, AmountWithDateToleranceHandler>();
        services.AddScoped<ITransferMatchHandler, AccountRelationshipHandler>();
        services.AddScoped<ITransferMatchHandler, PayeeTextAnalysisHandler>();
        services.AddScoped<ITransferMatchHandler, FuzzyTransferHandler>();

        // Register pipeline
        services.AddScoped<ITransferMatchingPipeline, TransferMatchingPipeline>();

        // Register services
        services.AddScoped<ITransferPatternLearningService, TransferPatternLearningService>();
        // All registrations are scoped, so one pipeline, its handlers and these services are
        // shared within a scope such as a single request.
        services.AddScoped<ITransferDetectionService, TransferDetectionService>();

        return services;
    }
}
