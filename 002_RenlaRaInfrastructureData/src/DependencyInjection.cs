using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.AI.Services.NaturalLanguageQuery;
using RenlaRa.Application.Accounts.Services;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Services;
using RenlaRa.Application.Investments.Services;
using RenlaRa.Application.Settings.Services;
using RenlaRa.Application.Settings.Security;
using RenlaRa.Application.Tax.Services;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Attachments;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Budgeting;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Chat;
using RenlaRa.Domain.Import;
using RenlaRa.Domain.Investments;
using RenlaRa.Domain.Billing;
using RenlaRa.Domain.Mileage;
using RenlaRa.Domain.AI;
using RenlaRa.Domain.Amazon;
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Services;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Reconciliation;
using RenlaRa.Domain.Statements;
using RenlaRa.Domain.Scheduling;
using RenlaRa.Domain.Settings;
using RenlaRa.Domain.StatementExtractor;
using RenlaRa.Domain.Subscriptions;
using RenlaRa.Domain.Tax;
using RenlaRa.Domain.Transactions;
using RenlaRa.Domain.Vendors;
using RenlaRa.Domain.Marketplace;
using RenlaRa.Domain.RealEstate;
using RenlaRa.Infrastructure.Data.Services;
using RenlaRa.Infrastructure.Data.Services.Email;
using RenlaRa.Infrastructure.Data.Services.Encryption;
using RenlaRa.Infrastructure.Data.Services.Pdf;

namespace RenlaRa.Infrastructure.Data;

/// <summary>
/// Extension methods for configuring Infrastructure.Data services.
/// </summary>
public static class DependencyInjection
{
    /// <summary>
    /// Adds the DbContext and all Data services to the service collection.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="connectionIdentifier">
    /// The database connection identifier (e.g., file path for SQLite).
    /// </param>
    /// <returns>The service collection for chaining.</returns>
    public static IServiceCollection AddInfrastructureData(
        this IServiceCollection services,
        string connectionIdentifier)
    {
        // Register DbContext with provider-agnostic configuration.
        // Registered as Scoped (one DbContext per scope).
        // The provider configuration dynamically configures based on active provider.
        services.AddDbContext<RenlaRaDbContext>((sp, options) =>
        {
            // The provider configuration is resolved from the provider the options callback
            // receives, so it comes from the same scope that creates the context. The connection
            // identifier is captured once when this method is called and never changes afterwards.
            var providerConfig = sp.GetRequiredService<IDatabaseProviderConfiguration>();
            // The configuration chooses the database provider and applies the identifier. No
            // fallback runs here, so an empty identifier is passed to the provider unchanged.
            providerConfig.ConfigureDbContext(options, connectionIdentifier);
        });

        // Register repositories and UnitOfWork
        RegisterSharedServices(services);

        // The same collection is returned so calls can be chained.
        return services;
    }

    /// <summary>
    /// Adds the DbContext and all Data services to the service collection.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="configureOptions">
    /// Action to configure the DbContext options.
    /// </param>
    /// <returns>The service collection for chaining.</returns>
    public static IServiceCollection AddInfrastructureData(
        this IServiceCollection services,
        Action<DbContextOptionsBuilder> configureOptions)
    {
        // Register DbContext with the provided configuration.
        // Registered as Scoped (one DbContext per scope).
        services.AddDbContext<RenlaRaDbContext>(configureOptions);

        // Register repositories and UnitOfWork
        RegisterSharedServices(services);

        // The caller's action fully decides the provider and connection. Nothing here reads a path
        // provider or a provider factory.
        return services;
    }

    /// <summary>
    /// Adds the DbContext and all Data services to the service collection with dynamic path resolution.
    /// The connection path is resolved at runtime from IDatabasePathProvider on EVERY context creation.
    /// This ensures SetPath() changes take effect on new DbContext instances.
    /// Supports multi-provider architecture via IDatabaseProviderFactory.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <returns>The service collection for chaining.</returns>
    public static IServiceCollection AddInfrastructureDataWithDynamicPath(this IServiceCollection services)
    {
        // Register DbContext with options that resolve path and provider from services on each creation
        services.AddDbContext<RenlaRaDbContext>((sp, options) =>
        {
            // The path provider must resolve to the same singleton instance that SetPath updates.
            // It is registered below as a forward to the concrete DatabasePathProvider singleton.
            // Registering the interface separately would create a second instance whose path never
            // changes.
            var pathProvider = sp.GetRequiredService<IDatabasePathProvider>();

            // Selecting provider configuration via DI.
            // Prefer the modern factory if registered, else fallback to legacy single configuration.
            IDatabaseProviderConfiguration providerConfig;
            // GetService returns null instead of throwing when no factory is registered. That lets
            // hosts that register only a single IDatabaseProviderConfiguration keep working. When
            // both are registered, the factory always wins.
            var providerFactory = sp.GetService<IDatabaseProviderFactory>();
            // ActiveProvider is read inside the options callback, so each new context picks up the
            // provider that is active at its own creation time. Caching it outside this lambda
            // would pin every context to the provider that was active when the first one was
            // built.
            if (providerFactory != null)
            {
                // Note: ActiveProvider is resolved dynamically at resolution time,
                // so any provider switch will be picked up on the next context creation.
                providerConfig = providerFactory.GetProviderConfiguration(providerFactory.ActiveProvider);
            }
            else
            {
                // Legacy fallback (single provider DI)
                providerConfig = sp.GetRequiredService<IDatabaseProviderConfiguration>();
            }

            // Use current path (or in-memory fallback when no file is open).
            // CRITICAL: HasOpenFile and CurrentPath are snapshotted from the SAME source (the
            // singleton pathProvider) at the same moment. If HasOpenFile were read elsewhere
            // (e.g. via static AsyncLocal) and CurrentPath used a different read, we could build
            // a context pointing at a file while HasOpenFile claims nothing's open — or vice
            // versa — and silently produce empty queries against the wrong database.
            if (pathProvider.HasOpenFile && !string.IsNullOrEmpty(pathProvider.CurrentPath))
            {
                // This branch runs only when the provider reports an open file and a non-empty
                // path, and both are read from the one path provider instance during the same
                // options build. Whatever the provider returns at this moment is baked into this
                // context's options. A later path change reaches only contexts created after it,
                // never one already handed out in an existing scope.
                providerConfig.ConfigureDbContext(options, pathProvider.CurrentPath);
                // PendingModelChangesWarning is ignored for both file-backed and in-memory
                // contexts. This keeps a model that differs from the last migration from throwing
                // when migrations run against either store.
                options.ConfigureWarnings(warnings =>
                {
                    // Suppress warnings that are expected during migration execution
                    warnings.Ignore(RelationalEventId.PendingModelChangesWarning);
                });
            }
            else
            {
                // This branch is reached when no file is open or the path is null or empty. The
                // context is configured against ":memory:", so queries in this scope see a fresh
                // empty store rather than failing. A missing path therefore shows up as missing
                // data, not as an exception, which is why the warning below is the only signal.
                providerConfig.ConfigureDbContext(options, ":memory:");
                // Log a warning — this fallback is only meant for the "no file open" state. If we
                // hit it while a file IS supposedly open, it means something read the path before
                // it was set, which is the bug the snapshot guard above is meant to prevent.
                var logger = sp.GetService<ILogger<RenlaRaDbContext>>();
                // The logger is optional here, so a container without logging still builds the
                // context and simply skips the warning. A null path is logged as "(null)" so the
                // two causes can be told apart: "nothing open" shows HasOpenFile=false, while a
                // path that went missing shows HasOpenFile=true.
                logger?.LogWarning(
                    "[DbContext] Falling back to :memory: database. HasOpenFile={HasOpenFile}, CurrentPath={Path}. If a file should be open, this is a bug — queries in this scope will see no data.",
                    pathProvider.HasOpenFile,
                    pathProvider.CurrentPath ?? "(null)");
                // This repeats the file branch's setting so the in-memory fallback behaves the
                // same way when migrations run.
                options.ConfigureWarnings(warnings =>
                {
                    // Suppress warnings that are expected during migration execution
                    warnings.Ignore(RelationalEventId.PendingModelChangesWarning);
                });
            }
        });

        // Register repositories and services, removing existing registrations first to avoid duplicates
        RegisterSharedServicesWithReplace(services);

        // The context registration above is built per creation. Only the service registrations are
        // made once, at the time this method is called.
        return services;
    }

    /// <summary>
    /// This method uses plain Add semantics, so it is meant to run once per service collection. It
    /// registers a smaller set than the replace variant. In particular, it never registers
    /// IDatabasePathProvider, so AddInfrastructureDataWithDynamicPath cannot rely on this path for
    /// it.
    /// </summary>
    private static void RegisterSharedServices(IServiceCollection services)
    {
        // Unit of Work
        services.AddScoped<IUnitOfWork, UnitOfWork>();

        // Repositories
        services.AddScoped<IAccountRepository, Repositories.AccountRepository>();
        // Repositories are scoped, so within one scope they share the single scoped
        // RenlaRaDbContext and its change tracking through IUnitOfWork.
        services.AddScoped<ITransactionRepository, Repositories.TransactionRepository>();
        services.AddScoped<ICategoryRepository, Repositories.CategoryRepository>();
        services.AddScoped<ICategoryRuleRepository, Repositories.CategoryRuleRepository>();
        services.AddScoped<IDuplicateResolutionRepository, Repositories.DuplicateResolutionRepository>();
        services.AddScoped<ITagRepository, Repositories.TagRepository>();
        services.AddScoped<IPayeeMasterRepository, Repositories.PayeeMasterRepository>();
        services.AddScoped<IScheduledTransactionRepository, Repositories.ScheduledTransactionRepository>();
        services.AddScoped<IBillReminderRepository, Repositories.BillReminderRepository>();
        services.AddScoped<IVehicleRepository, Repositories.VehicleRepository>();
        services.AddScoped<IMileageEntryRepository, Repositories.MileageEntryRepository>();
        services.AddScoped<ICustomerRepository, Repositories.CustomerRepository>();
        services.AddScoped<IServiceRepository, Repositories.ServiceRepository>();
        services.AddScoped<IInvoiceRepository, Repositories.InvoiceRepository>();
        services.AddScoped<IInvoiceActivityRepository, Repositories.InvoiceActivityRepository>();
        services.AddScoped<IInvoicePaymentRepository, Repositories.InvoicePaymentRepository>();
        services.AddScoped<IAttachmentRepository, Repositories.AttachmentRepository>();
        services.AddScoped<IVendorRepository, Repositories.VendorRepository>();
        services.AddScoped<ISecurityRepository, Repositories.SecurityRepository>();
        services.AddScoped<IHoldingRepository, Repositories.HoldingRepository>();
        services.AddScoped<IPriceHistoryRepository, Repositories.PriceHistoryRepository>();
        services.AddScoped<IInvestmentTransactionRepository, Repositories.InvestmentTransactionRepository>();
        services.AddScoped<IReconciliationRepository, Repositories.ReconciliationRepository>();
        services.AddScoped<IStatementRepository, Repositories.StatementRepository>();
        services.AddScoped<IBankConnectionRepository, Repositories.BankConnectionRepository>();
        services.AddScoped<ILinkedBankAccountRepository, Repositories.LinkedBankAccountRepository>();
        services.AddScoped<IPendingBankTransactionRepository, Repositories.PendingBankTransactionRepository>();
        services.AddScoped<ITransferLinkRepository, Repositories.TransferLinkRepository>();
        services.AddScoped<ITransferPatternRepository, Repositories.TransferPatternRepository>();
        services.AddScoped<IBrokerConnectionRepository, Repositories.BrokerConnectionRepository>();
        services.AddScoped<IWalletConnectionRepository, Repositories.WalletConnectionRepository>();
        services.AddScoped<IUserPreferenceRepository, Repositories.UserPreferenceRepository>();
        services.AddScoped<IInstanceSettingRepository, Repositories.InstanceSettingRepository>();
        services.AddScoped<IInstanceSecretMetaRepository, Repositories.InstanceSecretMetaRepository>();
        services.AddScoped<ICategoryScheduleCMappingRepository, Repositories.CategoryScheduleCMappingRepository>();
        services.AddScoped<IBudgetRepository, Repositories.BudgetRepository>();
        // The budget calculation service is registered alongside the repositories and is scoped
        // like them.
        services.AddScoped<IBudgetCalculationService, BudgetCalculationService>();
        services.AddScoped<IChatSessionRepository, Repositories.ChatSessionRepository>();
        services.AddScoped<IAISettingsRepository, Repositories.AISettingsRepository>();
        services.AddScoped<IAIUsageRepository, Repositories.AIUsageRepository>();
        services.AddScoped<IAmazonCaptureRepository, Repositories.AmazonCaptureRepository>();
        services.AddScoped<IAmazonInvoiceRepository, Repositories.AmazonInvoiceRepository>();
        services.AddScoped<IAmazonOrderRepository, Repositories.AmazonOrderRepository>();
        services.AddScoped<IAmazonChargeRepository, Repositories.AmazonChargeRepository>();
        services.AddScoped<IBankStatementTemplateRepository, Repositories.BankStatementTemplateRepository>();
        services.AddScoped<IStatementParserRepository, Repositories.StatementParserRepository>();
        services.AddScoped<IRecategorizationRepository, Repositories.RecategorizationRepository>();
        services.AddScoped<IRecurringInvoiceRepository, Repositories.RecurringInvoiceRepository>();
        services.AddScoped<IScheduledInvoiceSendRepository, Repositories.ScheduledInvoiceSendRepository>();
        services.AddScoped<IDetectedSubscriptionRepository, Repositories.DetectedSubscriptionRepository>();
        services.AddScoped<IMarketplaceAccountRepository, Repositories.MarketplaceAccountRepository>();
        services.AddScoped<ISettlementRepository, Repositories.SettlementRepository>();
        services.AddScoped<IFeeMappingRepository, Repositories.FeeMappingRepository>();
        services.AddScoped<IMarketplaceProductCostRepository, Repositories.MarketplaceProductCostRepository>();
        services.AddScoped<IPropertyValuationRepository, Repositories.PropertyValuationRepository>();
        services.AddScoped<IStatementFetchProfileRepository, Repositories.StatementFetchProfileRepository>();

        // Services
        services.AddScoped<IVendorPaymentService, VendorPaymentService>();
        services.AddScoped<IAccountBalanceService, AccountBalanceService>();
        services.AddScoped<IInvestmentBalanceService, InvestmentBalanceService>();
        // The file storage service is a singleton, so it lives across scopes and must not capture
        // the scoped DbContext.
        services.AddSingleton<IFileStorageService, FileStorageService>();
        // Instance-wide at-rest secret protection.
        services.AddSingleton<IInstanceSecretProtector, InstanceSecretProtector>();
    }

    /// <summary>
    /// Registers shared services with Replace semantics to support re-registration during
    /// UpdateProviderAsync. Uses RemoveAll before AddScoped to prevent duplicate registrations
    /// and ensure the most recent registration wins.
    /// </summary>
    private static void RegisterSharedServicesWithReplace(IServiceCollection services)
    {
        // Unit of Work
        services.RemoveAll<IUnitOfWork>();
        // RemoveAll followed by Add keeps exactly one registration per service type. Calling this
        // method again during a provider update therefore does not stack duplicates. A plain Add
        // would make IEnumerable resolution return every copy, while single resolution would still
        // pick the last one.
        services.AddScoped<IUnitOfWork, UnitOfWork>();

        // Repositories - Remove any existing registrations before adding new ones
        services.RemoveAll<IAccountRepository>();
        // Every repository removed here is added again in the block below. Any new repository
        // added to one list has to be added to the other as well, or a re-registration leaves
        // either a duplicate or a missing service.
        services.RemoveAll<ITransactionRepository>();
        services.RemoveAll<ICategoryRepository>();
        services.RemoveAll<ICategoryRuleRepository>();
        services.RemoveAll<IDuplicateResolutionRepository>();
        services.RemoveAll<ITagRepository>();
        services.RemoveAll<IPayeeMasterRepository>();
        services.RemoveAll<IRecurringInvoiceRepository>();
        services.RemoveAll<IScheduledInvoiceSendRepository>();
        services.RemoveAll<IScheduledTransactionRepository>();
        services.RemoveAll<IBillReminderRepository>();
        services.RemoveAll<IVehicleRepository>();
        services.RemoveAll<IMileageEntryRepository>();
        services.RemoveAll<ICustomerRepository>();
        services.RemoveAll<IServiceRepository>();
        services.RemoveAll<IInvoiceRepository>();
        services.RemoveAll<IInvoiceActivityRepository>();
        services.RemoveAll<IInvoicePaymentRepository>();
        services.RemoveAll<IAttachmentRepository>();
        services.RemoveAll<IVendorRepository>();
        services.RemoveAll<ISecurityRepository>();
        services.RemoveAll<IHoldingRepository>();
        services.RemoveAll<IPriceHistoryRepository>();
        services.RemoveAll<IInvestmentTransactionRepository>();
        services.RemoveAll<IReconciliationRepository>();
        services.RemoveAll<IStatementRepository>();
        services.RemoveAll<IBankConnectionRepository>();
        services.RemoveAll<ILinkedBankAccountRepository>();
        services.RemoveAll<IPendingBankTransactionRepository>();
        services.RemoveAll<ITransferLinkRepository>();
        services.RemoveAll<ITransferPatternRepository>();
        services.RemoveAll<IBrokerConnectionRepository>();
        services.RemoveAll<IWalletConnectionRepository>();
        services.RemoveAll<IUserPreferenceRepository>();
        services.RemoveAll<IInstanceSettingRepository>();
        services.RemoveAll<IInstanceSecretMetaRepository>();
        services.RemoveAll<ICategoryScheduleCMappingRepository>();
        services.RemoveAll<IBudgetRepository>();
        services.RemoveAll<IBudgetCalculationService>();
        services.RemoveAll<IChatSessionRepository>();
        services.RemoveAll<IAmazonCaptureRepository>();
        services.RemoveAll<IAmazonInvoiceRepository>();
        services.RemoveAll<IAmazonOrderRepository>();
        services.RemoveAll<IAmazonChargeRepository>();
        services.RemoveAll<IAISettingsRepository>();
        services.RemoveAll<IAIUsageRepository>();
        services.RemoveAll<IBankStatementTemplateRepository>();
        services.RemoveAll<IRecategorizationRepository>();
        services.RemoveAll<IStatementParserRepository>();
        services.RemoveAll<IDetectedSubscriptionRepository>();
        services.RemoveAll<IMarketplaceAccountRepository>();
        services.RemoveAll<ISettlementRepository>();
        services.RemoveAll<IFeeMappingRepository>();
        services.RemoveAll<IMarketplaceProductCostRepository>();
        services.RemoveAll<IPropertyValuationRepository>();
        services.RemoveAll<IStatementFetchProfileRepository>();

        // Register repositories
        services.AddScoped<IAccountRepository, Repositories.AccountRepository>();
        services.AddScoped<ITransactionRepository, Repositories.TransactionRepository>();
        services.AddScoped<ICategoryRepository, Repositories.CategoryRepository>();
        services.AddScoped<ICategoryRuleRepository, Repositories.CategoryRuleRepository>();
        services.AddScoped<IDuplicateResolutionRepository, Repositories.DuplicateResolutionRepository>();
        services.AddScoped<ITagRepository, Repositories.TagRepository>();
        services.AddScoped<IPayeeMasterRepository, Repositories.PayeeMasterRepository>();
        services.AddScoped<IScheduledTransactionRepository, Repositories.ScheduledTransactionRepository>();
        services.AddScoped<IBillReminderRepository, Repositories.BillReminderRepository>();
        services.AddScoped<IVehicleRepository, Repositories.VehicleRepository>();
        services.AddScoped<IMileageEntryRepository, Repositories.MileageEntryRepository>();
        services.AddScoped<ICustomerRepository, Repositories.CustomerRepository>();
        services.AddScoped<IServiceRepository, Repositories.ServiceRepository>();
        services.AddScoped<IInvoiceRepository, Repositories.InvoiceRepository>();
        services.AddScoped<IInvoiceActivityRepository, Repositories.InvoiceActivityRepository>();
        services.AddScoped<IInvoicePaymentRepository, Repositories.InvoicePaymentRepository>();
        services.AddScoped<IAttachmentRepository, Repositories.AttachmentRepository>();
        services.AddScoped<IVendorRepository, Repositories.VendorRepository>();
        services.AddScoped<ISecurityRepository, Repositories.SecurityRepository>();
        services.AddScoped<IHoldingRepository, Repositories.HoldingRepository>();
        services.AddScoped<IPriceHistoryRepository, Repositories.PriceHistoryRepository>();
        services.AddScoped<IInvestmentTransactionRepository, Repositories.InvestmentTransactionRepository>();
        services.AddScoped<IReconciliationRepository, Repositories.ReconciliationRepository>();
        services.AddScoped<IStatementRepository, Repositories.StatementRepository>();
        services.AddScoped<IRecurringInvoiceRepository, Repositories.RecurringInvoiceRepository>();
        services.AddScoped<IScheduledInvoiceSendRepository, Repositories.ScheduledInvoiceSendRepository>();
        services.AddScoped<IBankConnectionRepository, Repositories.BankConnectionRepository>();
        services.AddScoped<ILinkedBankAccountRepository, Repositories.LinkedBankAccountRepository>();
        services.AddScoped<IPendingBankTransactionRepository, Repositories.PendingBankTransactionRepository>();
        services.AddScoped<ITransferLinkRepository, Repositories.TransferLinkRepository>();
        services.AddScoped<ITransferPatternRepository, Repositories.TransferPatternRepository>();
        services.AddScoped<IBrokerConnectionRepository, Repositories.BrokerConnectionRepository>();
        services.AddScoped<IWalletConnectionRepository, Repositories.WalletConnectionRepository>();
        services.AddScoped<IUserPreferenceRepository, Repositories.UserPreferenceRepository>();
        services.AddScoped<IInstanceSettingRepository, Repositories.InstanceSettingRepository>();
        services.AddScoped<IInstanceSecretMetaRepository, Repositories.InstanceSecretMetaRepository>();
        services.AddScoped<ICategoryScheduleCMappingRepository, Repositories.CategoryScheduleCMappingRepository>();
        services.AddScoped<IBudgetRepository, Repositories.BudgetRepository>();
        services.AddScoped<IBudgetCalculationService, BudgetCalculationService>();
        services.AddScoped<IChatSessionRepository, Repositories.ChatSessionRepository>();
        services.AddScoped<IAISettingsRepository, Repositories.AISettingsRepository>();
        services.AddScoped<IAIUsageRepository, Repositories.AIUsageRepository>();
        services.AddScoped<IAmazonCaptureRepository, Repositories.AmazonCaptureRepository>();
        services.AddScoped<IAmazonInvoiceRepository, Repositories.AmazonInvoiceRepository>();
        services.AddScoped<IAmazonOrderRepository, Repositories.AmazonOrderRepository>();
        services.AddScoped<IAmazonChargeRepository, Repositories.AmazonChargeRepository>();
        services.AddScoped<IBankStatementTemplateRepository, Repositories.BankStatementTemplateRepository>();
        services.AddScoped<IRecategorizationRepository, Repositories.RecategorizationRepository>();
        services.AddScoped<IStatementParserRepository, Repositories.StatementParserRepository>();
        services.AddScoped<IDetectedSubscriptionRepository, Repositories.DetectedSubscriptionRepository>();
        services.AddScoped<IMarketplaceAccountRepository, Repositories.MarketplaceAccountRepository>();
        services.AddScoped<ISettlementRepository, Repositories.SettlementRepository>();
        services.AddScoped<IFeeMappingRepository, Repositories.FeeMappingRepository>();
        services.AddScoped<IMarketplaceProductCostRepository, Repositories.MarketplaceProductCostRepository>();
        services.AddScoped<IPropertyValuationRepository, Repositories.PropertyValuationRepository>();
        services.AddScoped<IStatementFetchProfileRepository, Repositories.StatementFetchProfileRepository>();

        // Services - remove existing registrations to support re-registration
        services.RemoveAll<IVendorPaymentService>();
        // Each service is removed right before it is re-added, so only the latest registration
        // stays in the collection.
        services.AddScoped<IVendorPaymentService, VendorPaymentService>();
        services.RemoveAll<IAccountBalanceService>();
        services.AddScoped<IAccountBalanceService, AccountBalanceService>();
        // This line and the registrations after it in this method use a plain Add with no
        // RemoveAll before them. Each repeated call to this method appends one more descriptor for
        // these types.
        services.AddScoped<IInvestmentBalanceService, InvestmentBalanceService>();
        services.AddScoped<IBlobReferenceChecker, BlobReferenceChecker>();
        // The concrete type is the one singleton instance. The interface registration below
        // forwards to it, so code that asks for DatabasePathProvider and code that asks for
        // IDatabasePathProvider share one path and one open-file state.
        services.AddSingleton<DatabasePathProvider>();
        services.AddSingleton<IDatabasePathProvider>(sp =>
            sp.GetRequiredService<DatabasePathProvider>());
        services.AddSingleton<IFileStorageService, FileStorageService>();
        // Attachment, thumbnail, encryption, PDF and email services are singletons. Any of them
        // that needs data has to create its own scope rather than take a scoped repository through
        // its constructor.
        services.AddSingleton<IAttachmentStorageService, AttachmentStorageService>();
        services.AddSingleton<IAttachmentMigrationService, AttachmentMigrationService>();
        services.AddSingleton<IThumbnailService, ThumbnailService>();
        services.AddSingleton<ITaxIdEncryptionService, TaxIdEncryptionService>();
        services.AddSingleton<ITokenEncryptionService, TokenEncryptionService>();
        services.AddSingleton<IAccountCredentialEncryptionService, AccountCredentialEncryptionService>();
        services.AddSingleton<IInvoicePdfService, InvoicePdfService>();
        services.AddSingleton<IEmailService, SmtpEmailService>();
        services.AddSingleton<IInvoiceEmailService, InvoiceEmailService>();

        // Learning architecture services
        services.AddSingleton<IAILearningRepository, Repositories.AILearningRepository>();

        // Application services
        services.AddScoped<IUserPreferencesService, UserPreferencesService>();
        services.AddScoped<IFormatService, FormatService>();
        services.AddScoped<IScheduleCMappingService, ScheduleCMappingService>();
        services.AddScoped<INaturalLanguageQueryExecutor, NaturalLanguageQueryExecutor>();

        // Instance-wide at-rest secret protection.
        services.AddSingleton<IInstanceSecretProtector, InstanceSecretProtector>();
    }
}
