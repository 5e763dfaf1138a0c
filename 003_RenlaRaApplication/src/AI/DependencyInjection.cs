/*
 * Registers the AI categorization services with the dependency injection container in one
 * extension call. The caches, prompt builder, validator, rule engine, consensus builder and
 * ensemble cache are singletons, while the orchestrator, providers, resolution, discovery,
 * learning and ensemble services are transient. The method returns the same collection, so calls
 * can be chained at startup.
 */
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application.AI.Discovery;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.AI.Learning;
using RenlaRa.Application.AI.Prompting;
using RenlaRa.Application.AI.Providers;
using RenlaRa.Application.AI.Rules;
using RenlaRa.Application.AI.Services;
using RenlaRa.Application.AI.Validation;
using RenlaRa.Application.Banking.Services;

namespace RenlaRa.Application.AI;

public static class DependencyInjection
{
    public static IServiceCollection AddAICategorizationServices(this IServiceCollection services)
    {
        // Core services
        services.AddSingleton<ICategorizationCache, CategorizationCache>();
        // Singleton registrations live as long as the container, so one instance and any state it
        // holds is shared by every consumer.
        services.AddSingleton<IPromptBuilder, PromptFactory>();
        services.AddSingleton<ICategorizationValidator, CategorizationValidator>();
        services.AddTransient<ICategorizationEvaluator, CategorizationEvaluator>();
        services.AddTransient<IProviderChainOrchestrator, ProviderChainOrchestrator>();
        
        // Primary service
        services.AddTransient<IAICategorizationService, AICategorizationService>();
        
        // Individual providers for the orchestrator
        services.AddTransient<IAICategorizationProvider, HistoricalCategorizationProvider>();
        // Three implementations share IAICategorizationProvider, so resolving
        // IEnumerable<IAICategorizationProvider> yields all three in registration order, while
        // resolving the single interface yields only the last one registered, the keyword
        // provider.
        services.AddTransient<IAICategorizationProvider, RulesEngineProvider>();
        services.AddTransient<IAICategorizationProvider, KeywordCategorizationProvider>();
        
        // Engine
        services.AddSingleton<ICategorizationRuleEngine, CategorizationRuleEngine>();
        services.AddTransient<ICategoryResolutionService, CategoryResolutionService>();
        services.AddTransient<ICategoryAlternativeService, CategoryAlternativeService>();
        services.AddTransient<ICategoryDiscoveryAgent, CategoryDiscoveryAgent>();
        services.AddTransient<ILearningRulesService, LearningRulesService>();

        // Ensemble Services
        services.AddSingleton<IConsensusBuilder, ConsensusBuilder>();
        services.AddSingleton<IEnsembleResultCache, EnsembleResultCache>();
        services.AddTransient<IEnsembleCategorizationService, EnsembleCategorizationService>();

        return services;
    }
}
