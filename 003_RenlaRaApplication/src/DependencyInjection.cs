/*
 * Registers the application layer with the DI container in one AddApplication call. It adds
 * MediatR handlers with a logging and a validation pipeline behavior, FluentValidation validators,
 * AutoMapper profiles, and the layer's services, all of which are registered as scoped. Several
 * interfaces get more than one implementation: balance calculators, file parsers, marketplace API
 * clients and settlement parsers. These resolve together as an IEnumerable, while a
 * single-instance resolution returns the last one registered. A few types are registered by
 * concrete class only.
 */
using System.Reflection;
using FluentValidation;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using RenlaRa.Application.Accounts.Calculators;
using RenlaRa.Application.Accounts.Services;
using RenlaRa.Application.AI.Rules;
using RenlaRa.Application.AI.Services.NaturalLanguageQuery;
using RenlaRa.Application.Amazon.Coordinators;
using RenlaRa.Application.Amazon.Interfaces;
using RenlaRa.Application.Amazon.Services;
using RenlaRa.Application.Banking.Coordinators;
using RenlaRa.Application.Banking.Matching;
using RenlaRa.Application.Banking.Services;
using RenlaRa.Application.Budgets.Services;
using RenlaRa.Application.Categorization.Services;
using RenlaRa.Application.Common.Behaviors;
using RenlaRa.Application.Import.Interfaces;
using RenlaRa.Application.Import.Matching;
using RenlaRa.Application.Import.Parsers;
using RenlaRa.Application.Import.Parsers.QboTransactionDetail;
using RenlaRa.Application.Import.QboMigration.Services;
using RenlaRa.Application.Import.QboMigration.Stages;
using RenlaRa.Application.Import.Services;
using RenlaRa.Application.Marketplace.Interfaces;
using RenlaRa.Application.Marketplace.Services;
using RenlaRa.Application.Reconciliation.Coordinators;
using RenlaRa.Application.Reconciliation.Services;
using RenlaRa.Application.RecurringInvoices.Services;
using RenlaRa.Application.Reports.Services;
using RenlaRa.Application.Subscriptions.Services;
using RenlaRa.Application.Transactions.Coordinators;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application;

/// <summary>
/// Extension methods for registering application-layer services.
/// </summary>
public static class DependencyInjection
{
    /// <summary>
    /// Registers MediatR handlers from this assembly together with the
    /// logging and validation pipeline behaviors, the validators, mapping profiles and services.
    /// </summary>
    public static IServiceCollection AddApplication(this IServiceCollection services)
    {
        // GetExecutingAssembly is the assembly this code is compiled into, so scanning finds
        // handlers, validators and profiles of the application layer only, not those of other
        // assemblies.
        var assembly = Assembly.GetExecutingAssembly();

        services.AddMediatR(cfg =>
        {
            // Picks up every request and notification handler implementation in the assembly.
            cfg.RegisterServicesFromAssembly(assembly);
            // MediatR runs behaviors in registration order, so logging wraps validation and a
            // request that fails validation still passes through the logging behavior; swapping
            // these two lines would change that.
            cfg.AddBehavior(typeof(IPipelineBehavior<,>), typeof(LoggingBehavior<,>), ServiceLifetime.Transient);
            // Transient lifetime gives each request a new behavior instance.
            cfg.AddBehavior(typeof(IPipelineBehavior<,>), typeof(ValidationBehavior<,>), ServiceLifetime.Transient);
        });

        // The validation behavior runs the validators it finds in the container, so every
        // validator of this assembly is registered here, and so are the AutoMapper profiles the
        // query handlers map with.
        services.AddValidatorsFromAssembly(assembly, ServiceLifetime.Transient);
        services.AddAutoMapper(assembly);

        // The services, coordinators and parsers of this assembly that handlers and view models
        // take through their constructors.
        services.AddTransferMatching();
        services.AddTransactionMatching();

        // Scoped registrations share one instance per DI scope, so every consumer resolved within
        // the same scope sees the same object.
        services.AddScoped<IAccountBalanceCalculatorFactory, AccountBalanceCalculatorFactory>();
        // Five implementations of one interface: resolving IEnumerable<IAccountBalanceCalculator>
        // yields all of them in this order, while resolving a single IAccountBalanceCalculator
        // returns the last, AssetAccountCalculator. Each reports CanHandle and Priority, as
        // LoanAccountCalculator does with IsLoanAccount and 10.
        services.AddScoped<IAccountBalanceCalculator, BankingAccountCalculator>();
        services.AddScoped<IAccountBalanceCalculator, CreditAccountCalculator>();
        services.AddScoped<IAccountBalanceCalculator, LoanAccountCalculator>();
        services.AddScoped<IAccountBalanceCalculator, InvestmentAccountCalculator>();
        services.AddScoped<IAccountBalanceCalculator, AssetAccountCalculator>();
        // Qualified with its Domain namespace because no using directive imports
        // RenlaRa.Domain.Accounts.
        services.AddScoped<Domain.Accounts.ILoanTransferDetectionService, LoanTransferDetectionService>();

        services.AddScoped<IBulkTransactionCoordinator, BulkTransactionCoordinator>();
        services.AddScoped<ISplitTransactionCoordinator, SplitTransactionCoordinator>();
        services.AddScoped<ICategoryCleanupService, CategoryCleanupService>();
        services.AddScoped<ICategoryHierarchyService, CategoryHierarchyService>();

        services.AddScoped<ITransactionProcessorService, TransactionProcessorService>();
        services.AddScoped<ISimilarPayeeMatcher, SimilarPayeeMatcher>();
        services.AddScoped<IBankAccountSummaryService, BankAccountSummaryService>();
        services.AddScoped<IAccountCardManager, AccountCardManager>();
        services.AddScoped<ICategorizationBatchCoordinator, CategorizationBatchCoordinator>();
        services.AddScoped<IPendingTransactionListCoordinator, PendingTransactionListCoordinator>();

        services.AddScoped<IImportService, ImportService>();
        // Five parsers share IFileParser and resolve together as a collection in registration
        // order: OFX, QIF, CSV, PDF statement, then QBO transaction detail.
        services.AddScoped<IFileParser, OfxParser>();
        services.AddScoped<IFileParser, QifParser>();
        services.AddScoped<IFileParser, CsvParser>();
        services.AddScoped<IFileParser, PdfStatementParser>();
        services.AddScoped<IFileParser, QboTransactionDetailParser>();
        // The three QBO migration stages each have their own interface, so each is injected
        // individually rather than as part of a collection.
        services.AddScoped<IQboAccountCreationStage, QboAccountCreationStage>();
        services.AddScoped<IQboCategoryCreationStage, QboCategoryCreationStage>();
        services.AddScoped<IQboTransactionImportStage, QboTransactionImportStage>();

        services.AddScoped<IReconciliationMatchingEngine, ReconciliationMatchingEngine>();
        services.AddScoped<IReconciliationSessionService, ReconciliationSessionService>();
        services.AddScoped<IReconciliationSessionCoordinator, ReconciliationSessionCoordinator>();
        services.AddScoped<IStatementParserService, StatementParserService>();
        services.AddScoped<IStatementParsingCoordinator, StatementParsingCoordinator>();
        services.AddScoped<ITransactionMatchingService, TransactionMatchingService>();
        services.AddScoped<ILoanReconciliationMatchingService, LoanReconciliationMatchingService>();

        services.AddScoped<IAIBudgetService, AIBudgetService>();
        services.AddScoped<IBudgetTemplateService, BudgetTemplateService>();
        services.AddScoped<IScheduledInvoiceSendDispatcher, ScheduledInvoiceSendDispatcher>();
        services.AddScoped<IProfitLossClassificationService, ProfitLossClassificationService>();
        services.AddScoped<ISubscriptionDetectionService, SubscriptionDetectionService>();

        services.AddScoped<IDatabaseRuleProvider, DatabaseRuleProvider>();
        services.AddScoped<IDatabaseSchemaProvider, DatabaseSchemaProvider>();
        services.AddScoped<INaturalLanguageSqlGenerator, NaturalLanguageSqlGenerator>();
        services.AddScoped<IInsightGenerator, InsightGenerator>();
        services.AddScoped<IQueryIntentDetector, QueryIntentDetector>();
        services.AddScoped<ISqlQueryValidator, SqlQueryValidator>();
        services.AddScoped<IQueryResultFormatter, QueryResultFormatter>();

        // Registered under the concrete type only, so these can be injected by class name and not
        // through any interface.
        services.AddScoped<QboTransactionDetailAnalyzer>();
        services.AddScoped<QboMigrationService>();
        services.AddScoped<IQboMigrationValidator, QboMigrationValidator>();

        services.AddScoped<IAmazonOrderMatchingService, AmazonOrderMatchingService>();
        services.AddScoped<IAmazonMatchingService, AmazonMatchingService>();
        services.AddScoped<IAmazonMatchingCoordinator, AmazonMatchingCoordinator>();
        services.AddScoped<IAmazonExtractionService, AmazonExtractionService>();
        services.AddScoped<IAmazonAnalyticsCsvParser, AmazonAnalyticsCsvParser>();
        // Also concrete-only, unlike the analytics parser just above, which is registered through
        // its interface.
        services.AddScoped<AmazonReconciliationCsvParser>();

        services.AddScoped<IAccrualSplitter, AccrualSplitter>();
        services.AddScoped<IDefaultFeeMappingSeeder, DefaultFeeMappingSeeder>();
        services.AddScoped<IMarketplaceSyncService, MarketplaceSyncService>();
        // Three clients share IMarketplaceApiClient; a consumer taking a single instance gets
        // EtsyApiClient, the last one registered.
        services.AddScoped<IMarketplaceApiClient, EbayApiClient>();
        services.AddScoped<IMarketplaceApiClient, ShopifyApiClient>();
        services.AddScoped<IMarketplaceApiClient, EtsyApiClient>();
        services.AddScoped<MappingEngine>();
        // Four settlement parsers share one interface and resolve together in this order: Amazon,
        // eBay, Etsy, Shopify.
        services.AddScoped<IMarketplaceSettlementParser, AmazonSettlementParser>();
        services.AddScoped<IMarketplaceSettlementParser, EbaySettlementParser>();
        services.AddScoped<IMarketplaceSettlementParser, EtsySettlementParser>();
        services.AddScoped<IMarketplaceSettlementParser, ShopifySettlementParser>();

        // Returned so the call can be chained with other IServiceCollection extensions.
        return services;
    }
}
