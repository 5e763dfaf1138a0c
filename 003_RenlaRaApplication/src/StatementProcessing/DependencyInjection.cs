/*
 * Registers the statement processor and validator services as scoped, so each dependency-injection
 * scope gets one instance of each, and returns the collection for chaining.
 */
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application.StatementProcessing.Interfaces;
using RenlaRa.Application.StatementProcessing.Services;

namespace RenlaRa.Application.StatementProcessing;

public static class DependencyInjection
{
    public static IServiceCollection AddStatementProcessingServices(this IServiceCollection services)
    {
        services.AddScoped<IStatementProcessor, StatementProcessorService>();
        services.AddScoped<IStatementValidator, StatementValidatorService>();
        
        return services;
    }
}
