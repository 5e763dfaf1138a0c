using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application.Import.Matching.Handlers;

namespace RenlaRa.Application.Import.Matching;

/// <summary>
/// Extension methods for registering transaction matching services.
/// </summary>
public static class MatchingDependencyInjection
{
    /// <summary>
    /// Adds transaction matching services to the dependency injection container.
    /// Registers all matching handlers in priority order and the matching pipeline.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <returns>The service collection for chaining.</returns>
    public static IServiceCollection AddTransactionMatching(this IServiceCollection services)
    {
        // Register handlers in priority order
        // Highest priority: exact ID matches
        services.AddScoped<ITransactionMatchingHandler, ImportIdMatchingHandler>();
        
        // High priority: exact fingerprint matches
        services.AddScoped<ITransactionMatchingHandler, ExactFingerprintMatchingHandler>();
        
        // High priority: domain-specific pattern matching for invoice payments
        services.AddScoped<ITransactionMatchingHandler, InvoicePaymentDepositMatchingHandler>();
        
        // Medium-high priority: transfer matching
        services.AddScoped<ITransactionMatchingHandler, TransferAmountMatchingHandler>();
        
        // Medium priority: amount and date window matching
        services.AddScoped<ITransactionMatchingHandler, AmountDateWindowMatchingHandler>();
        
        // Medium priority: amount and payee matching
        services.AddScoped<ITransactionMatchingHandler, AmountPayeePrefixMatchingHandler>();
        
        // Lower priority: check number matching
        services.AddScoped<ITransactionMatchingHandler, CheckNumberMatchingHandler>();
        
        // Lowest priority: fuzzy composite matching as fallback
        services.AddScoped<ITransactionMatchingHandler, FuzzyCompositeMatchingHandler>();
        
        // Register the pipeline
        services.AddScoped<ITransactionMatchingPipeline, TransactionMatchingPipeline>();
        
        // Several implementations are registered under the same handler interface, so resolving an
        // enumerable of it returns them in this registration order. Reordering these calls changes
        // which handler is consulted first, and adding a handler means choosing its slot here. All
        // of them, like the pipeline, are scoped, so one instance serves each scope.
        return services;
    }
}
