/*
 * Maps the application's domain entities to the database through Entity Framework Core and adds
 * bookkeeping to synchronous saves. OnModelCreating applies one configuration class per entity
 * type, and each DbSet property exposes one entity type to queries. SaveChanges works in a fixed
 * order over the shared change tracker: it stamps CreatedAt and ModifiedAt on added or modified
 * entities, takes the pending domain events off tracked aggregates, commits, and only then hands
 * the events one by one to the dispatcher. Events go out only after a successful commit, and only
 * when the context was built with a dispatcher.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Import;
using RenlaRa.Infrastructure.Data.Configurations;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Scheduling;
using RenlaRa.Domain.Billing;
using RenlaRa.Domain.Budgeting;
using RenlaRa.Domain.Mileage;
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Services;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Attachments;
using RenlaRa.Domain.Files;
using RenlaRa.Domain.Vendors;
using RenlaRa.Domain.Investments;
using RenlaRa.Domain.Reconciliation;
using RenlaRa.Domain.Statements;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Settings;
using RenlaRa.Domain.Transactions;
using RenlaRa.Domain.Tax;
using RenlaRa.Domain.Chat;
using RenlaRa.Domain.AI;
using RenlaRa.Domain.Amazon;
using RenlaRa.Domain.Marketplace;
using RenlaRa.Domain.StatementExtractor;
using RenlaRa.Domain.RealEstate;
using RenlaRa.Domain.Subscriptions;
using RenlaRa.Infrastructure.Data.DataModels;
using RenlaRa.Application.Common.Interfaces;

namespace RenlaRa.Infrastructure.Data;

public partial class RenlaRaDbContext : DbContext
{
    /// <summary>
    /// Null when the context comes from the options-only constructor. SaveChanges then still
    /// gathers and clears domain events but discards them instead of dispatching.
    /// </summary>
    private readonly IDomainEventDispatcher? _domainEventDispatcher;

    /// <summary>
    /// Builds a context with no event dispatcher. Saves through this instance stamp timestamps and
    /// empty the aggregates' event lists, but no handler ever sees those events.
    /// </summary>
    public RenlaRaDbContext(DbContextOptions<RenlaRaDbContext> options)
        : base(options)
    {
    }

    /// <summary>
    /// Builds a context that passes domain events to the given dispatcher after each successful
    /// SaveChanges. The dispatcher is held for the lifetime of this context instance.
    /// </summary>
    public RenlaRaDbContext(
        DbContextOptions<RenlaRaDbContext> options,
        IDomainEventDispatcher domainEventDispatcher)
        : base(options)
    {
        // Stored once and only read in SaveChanges, so swapping dispatchers means building a new
        // context.
        _domainEventDispatcher = domainEventDispatcher;
    }

    /// <summary>
    /// Each set is an expression-bodied property that calls Set&lt;T&gt;() on every access, so no
    /// setter or field is involved. The entity type must also be part of the model that
    /// OnModelCreating builds.
    /// </summary>
    public DbSet<Account> Accounts => Set<Account>();
    public DbSet<Transaction> Transactions => Set<Transaction>();
    public DbSet<TransactionSplit> TransactionSplits => Set<TransactionSplit>();
    public DbSet<Category> Categories => Set<Category>();
    public DbSet<Tag> Tags => Set<Tag>();
    public DbSet<PayeeMaster> PayeeMasters => Set<PayeeMaster>();
    public DbSet<PayeePattern> PayeePatterns => Set<PayeePattern>();
    public DbSet<CategoryRule> CategoryRules => Set<CategoryRule>();
    public DbSet<DuplicateResolution> DuplicateResolutions => Set<DuplicateResolution>();
    public DbSet<TransactionTag> TransactionTags => Set<TransactionTag>();
    public DbSet<ScheduledTransaction> ScheduledTransactions => Set<ScheduledTransaction>();
    public DbSet<BillReminder> BillReminders => Set<BillReminder>();
    public DbSet<BillPayment> BillPayments => Set<BillPayment>();
    public DbSet<Budget> Budgets => Set<Budget>();
    public DbSet<BudgetCategory> BudgetCategories => Set<BudgetCategory>();
    public DbSet<Vehicle> Vehicles => Set<Vehicle>();
    public DbSet<MileageEntry> MileageEntries => Set<MileageEntry>();
    public DbSet<Customer> Customers => Set<Customer>();
    public DbSet<Service> Services => Set<Service>();
    public DbSet<Invoice> Invoices => Set<Invoice>();
    public DbSet<InvoiceLineItem> InvoiceLineItems => Set<InvoiceLineItem>();
    public DbSet<InvoiceActivity> InvoiceActivities => Set<InvoiceActivity>();
    public DbSet<InvoicePayment> InvoicePayments => Set<InvoicePayment>();
    public DbSet<RecurringInvoice> RecurringInvoices => Set<RecurringInvoice>();
    public DbSet<RecurringInvoiceLineItem> RecurringInvoiceLineItems => Set<RecurringInvoiceLineItem>();
    public DbSet<ScheduledInvoiceSend> ScheduledInvoiceSends => Set<ScheduledInvoiceSend>();
    public DbSet<Attachment> Attachments => Set<Attachment>();
    public DbSet<AttachmentLink> AttachmentLinks => Set<AttachmentLink>();
    public DbSet<FileContent> FileContents => Set<FileContent>();
    public DbSet<Vendor> Vendors => Set<Vendor>();
    public DbSet<Security> Securities => Set<Security>();
    public DbSet<Holding> Holdings => Set<Holding>();
    /// <summary>
    /// The property name is singular, like InstanceSecretMeta below, so queries use these names
    /// exactly as written.
    /// </summary>
    public DbSet<PriceHistory> PriceHistory => Set<PriceHistory>();
    public DbSet<InvestmentTransaction> InvestmentTransactions => Set<InvestmentTransaction>();
    public DbSet<Reconciliation> Reconciliations => Set<Reconciliation>();
    public DbSet<Statement> Statements => Set<Statement>();
    public DbSet<StatementLine> StatementLines => Set<StatementLine>();
    public DbSet<BankConnection> BankConnections => Set<BankConnection>();
    public DbSet<LinkedBankAccount> LinkedBankAccounts => Set<LinkedBankAccount>();
    public DbSet<PendingBankTransaction> PendingBankTransactions => Set<PendingBankTransaction>();
    public DbSet<TransferLink> TransferLinks => Set<TransferLink>();
    public DbSet<TransferPattern> TransferPatterns => Set<TransferPattern>();
    public DbSet<UserPreference> UserPreferences => Set<UserPreference>();
    public DbSet<InstanceSetting> InstanceSettings => Set<InstanceSetting>();
    /// <summary>
    /// Named in the singular, matching the entity type name rather than the plural style of most
    /// other sets.
    /// </summary>
    public DbSet<InstanceSecretMeta> InstanceSecretMeta => Set<InstanceSecretMeta>();
    public DbSet<SharedSetting> SharedSettings => Set<SharedSetting>();
    public DbSet<CategoryScheduleCMapping> CategoryScheduleCMappings => Set<CategoryScheduleCMapping>();
    public DbSet<ChatSession> ChatSessions => Set<ChatSession>();
    public DbSet<ChatMessage> ChatMessages => Set<ChatMessage>();
    public DbSet<AISettings> AISettings => Set<AISettings>();
    public DbSet<AIUsageRecord> AIUsageRecords => Set<AIUsageRecord>();
    public DbSet<AmazonCapture> AmazonCaptures => Set<AmazonCapture>();
    public DbSet<AmazonInvoice> AmazonInvoices => Set<AmazonInvoice>();
    public DbSet<AmazonInvoiceItem> AmazonInvoiceItems => Set<AmazonInvoiceItem>();
    public DbSet<AmazonOrder> AmazonOrders => Set<AmazonOrder>();
    public DbSet<AmazonOrderItem> AmazonOrderItems => Set<AmazonOrderItem>();
    public DbSet<AmazonCharge> AmazonCharges => Set<AmazonCharge>();
    public DbSet<AmazonChargeOrder> AmazonChargeOrders => Set<AmazonChargeOrder>();
    public DbSet<WalletConnection> WalletConnections => Set<WalletConnection>();
    public DbSet<BrokerConnection> BrokerConnections => Set<BrokerConnection>();
    public DbSet<LinkedBrokerAccount> LinkedBrokerAccounts => Set<LinkedBrokerAccount>();
    public DbSet<BankStatementTemplate> BankStatementTemplates => Set<BankStatementTemplate>();
    public DbSet<RecategorizationRun> RecategorizationRuns => Set<RecategorizationRun>();
    public DbSet<RecategorizationSnapshot> RecategorizationSnapshots => Set<RecategorizationSnapshot>();
    public DbSet<StatementParser> StatementParsers => Set<StatementParser>();
    public DbSet<StatementParserVersion> StatementParserVersions => Set<StatementParserVersion>();
    public DbSet<DetectedSubscription> DetectedSubscriptions => Set<DetectedSubscription>();
    public DbSet<MarketplaceAccount> MarketplaceAccounts => Set<MarketplaceAccount>();
    public DbSet<Settlement> Settlements => Set<Settlement>();
    public DbSet<SettlementLine> SettlementLines => Set<SettlementLine>();
    public DbSet<FeeMapping> FeeMappings => Set<FeeMapping>();
    public DbSet<MarketplaceProductCost> MarketplaceProductCosts => Set<MarketplaceProductCost>();
    public DbSet<PropertyValuation> PropertyValuations => Set<PropertyValuation>();
    public DbSet<StatementFetchProfile> StatementFetchProfiles => Set<StatementFetchProfile>();
    /// <summary>
    /// The property name AppLogs differs from the entity name AppLogEntry; code that queries log
    /// rows must use AppLogs.
    /// </summary>
    public DbSet<AppLogEntry> AppLogs => Set<AppLogEntry>();

    /// <summary>
    /// Builds the model by applying one IEntityTypeConfiguration per entity type. EF Core builds
    /// the model once per context type and caches it, so this runs on first use rather than for
    /// every context instance. Table names, keys, relationships and conversions for each type are
    /// set in those configuration classes.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Calls the base implementation first so its defaults are in place before the per-type
        // configurations refine them.
        base.OnModelCreating(modelBuilder);
        
        // Each ApplyConfiguration call creates a fresh configuration object and runs its Configure
        // method against the builder for that entity type. A new entity type needs both a DbSet
        // above and a line here for its mapping to be applied.
        modelBuilder.ApplyConfiguration(new AccountConfiguration());
        // These configuration classes are written with their full namespace, while others rely on
        // the using directive. Both forms resolve to the same Configurations namespace.
        modelBuilder.ApplyConfiguration(new RenlaRa.Infrastructure.Data.Configurations.TransactionConfiguration());
        modelBuilder.ApplyConfiguration(new RenlaRa.Infrastructure.Data.Configurations.TransactionSplitConfiguration());
        modelBuilder.ApplyConfiguration(new CategoryConfiguration());
        modelBuilder.ApplyConfiguration(new TagConfiguration());
        modelBuilder.ApplyConfiguration(new RenlaRa.Infrastructure.Data.Configurations.PayeeMasterConfiguration());
        modelBuilder.ApplyConfiguration(new RenlaRa.Infrastructure.Data.Configurations.PayeePatternConfiguration());
        modelBuilder.ApplyConfiguration(new RenlaRa.Infrastructure.Data.Configurations.CategoryRuleConfiguration());
        modelBuilder.ApplyConfiguration(new RenlaRa.Infrastructure.Data.Configurations.DuplicateResolutionConfiguration());
        modelBuilder.ApplyConfiguration(new RenlaRa.Infrastructure.Data.Configurations.TransactionTagConfiguration());
        modelBuilder.ApplyConfiguration(new ScheduledTransactionConfiguration());
        modelBuilder.ApplyConfiguration(new BillReminderConfiguration());
        modelBuilder.ApplyConfiguration(new BillPaymentConfiguration());
        modelBuilder.ApplyConfiguration(new BudgetConfiguration());
        modelBuilder.ApplyConfiguration(new BudgetCategoryConfiguration());
        modelBuilder.ApplyConfiguration(new VehicleConfiguration());
        modelBuilder.ApplyConfiguration(new MileageEntryConfiguration());
        modelBuilder.ApplyConfiguration(new CustomerConfiguration());
        modelBuilder.ApplyConfiguration(new ServiceConfiguration());
        modelBuilder.ApplyConfiguration(new InvoiceConfiguration());
        modelBuilder.ApplyConfiguration(new InvoiceLineItemConfiguration());
        modelBuilder.ApplyConfiguration(new InvoicePaymentConfiguration());
        modelBuilder.ApplyConfiguration(new InvoiceActivityConfiguration());
        modelBuilder.ApplyConfiguration(new RecurringInvoiceConfiguration());
        modelBuilder.ApplyConfiguration(new ScheduledInvoiceSendConfiguration());
        modelBuilder.ApplyConfiguration(new RecurringInvoiceLineItemConfiguration());
        modelBuilder.ApplyConfiguration(new AttachmentConfiguration());
        modelBuilder.ApplyConfiguration(new AttachmentLinkConfiguration());
        modelBuilder.ApplyConfiguration(new VendorConfiguration());
        modelBuilder.ApplyConfiguration(new SecurityConfiguration());
        modelBuilder.ApplyConfiguration(new HoldingConfiguration());
        modelBuilder.ApplyConfiguration(new PriceHistoryConfiguration());
        modelBuilder.ApplyConfiguration(new InvestmentTransactionConfiguration());
        modelBuilder.ApplyConfiguration(new ReconciliationConfiguration());
        modelBuilder.ApplyConfiguration(new StatementConfiguration());
        modelBuilder.ApplyConfiguration(new StatementLineConfiguration());
        modelBuilder.ApplyConfiguration(new BankConnectionConfiguration());
        modelBuilder.ApplyConfiguration(new LinkedBankAccountConfiguration());
        modelBuilder.ApplyConfiguration(new PendingBankTransactionConfiguration());
        modelBuilder.ApplyConfiguration(new UserPreferenceConfiguration());
        modelBuilder.ApplyConfiguration(new InstanceSettingConfiguration());
        modelBuilder.ApplyConfiguration(new InstanceSecretMetaConfiguration());
        modelBuilder.ApplyConfiguration(new SharedSettingConfiguration());
        modelBuilder.ApplyConfiguration(new CategoryScheduleCMappingConfiguration());
        modelBuilder.ApplyConfiguration(new ChatSessionConfiguration());
        modelBuilder.ApplyConfiguration(new ChatMessageConfiguration());
        modelBuilder.ApplyConfiguration(new AISettingsConfiguration());
        modelBuilder.ApplyConfiguration(new AIUsageRecordConfiguration());
        modelBuilder.ApplyConfiguration(new AmazonCaptureConfiguration());
        modelBuilder.ApplyConfiguration(new AmazonInvoiceConfiguration());
        modelBuilder.ApplyConfiguration(new AmazonInvoiceItemConfiguration());
        modelBuilder.ApplyConfiguration(new AmazonOrderConfiguration());
        modelBuilder.ApplyConfiguration(new AmazonOrderItemConfiguration());
        modelBuilder.ApplyConfiguration(new AmazonChargeConfiguration());
        modelBuilder.ApplyConfiguration(new AmazonChargeOrderConfiguration());
        modelBuilder.ApplyConfiguration(new WalletConnectionConfiguration());
        modelBuilder.ApplyConfiguration(new BrokerConnectionConfiguration());
        modelBuilder.ApplyConfiguration(new LinkedBrokerAccountConfiguration());
        modelBuilder.ApplyConfiguration(new TransferLinkConfiguration());
        modelBuilder.ApplyConfiguration(new TransferPatternConfiguration());
        modelBuilder.ApplyConfiguration(new BankStatementTemplateConfiguration());
        modelBuilder.ApplyConfiguration(new RecategorizationRunConfiguration());
        modelBuilder.ApplyConfiguration(new RecategorizationSnapshotConfiguration());
        modelBuilder.ApplyConfiguration(new StatementParserConfiguration());
        modelBuilder.ApplyConfiguration(new StatementParserVersionConfiguration());
        modelBuilder.ApplyConfiguration(new DetectedSubscriptionConfiguration());
        modelBuilder.ApplyConfiguration(new MarketplaceAccountConfiguration());
        modelBuilder.ApplyConfiguration(new SettlementConfiguration());
        modelBuilder.ApplyConfiguration(new SettlementLineConfiguration());
        modelBuilder.ApplyConfiguration(new FeeMappingConfiguration());
        modelBuilder.ApplyConfiguration(new MarketplaceProductCostConfiguration());
        modelBuilder.ApplyConfiguration(new PropertyValuationConfiguration());
        modelBuilder.ApplyConfiguration(new StatementFetchProfileConfiguration());
        // FileContent's configuration comes near the end even though its DbSet sits among the
        // attachment sets; the position of a call in this list is independent of the order of the
        // properties.
        modelBuilder.ApplyConfiguration(new FileContentConfiguration());
        modelBuilder.ApplyConfiguration(new AppLogEntryConfiguration());
    }

    /// <summary>
    /// Runs the save pipeline in a fixed order: timestamps are written into tracked values first,
    /// so they reach the database in the same commit. Events are gathered and cleared before the
    /// commit, and dispatched only after base.SaveChanges returns. If the commit throws, the
    /// gathered events are not dispatched, and because they were already cleared from their
    /// aggregates, a retry on the same context will not gather them again.
    /// </summary>
    public override int SaveChanges()
    {
        // Update timestamps for entities
        UpdateTimestamps();

        // Collect domain events before saving
        var domainEvents = CollectDomainEvents();

        // Save changes
        var result = base.SaveChanges();

        // Dispatch domain events after save
        if (_domainEventDispatcher != null && domainEvents.Count > 0)
        {
            // Dispatches in the order the events were gathered: change-tracker order across
            // aggregates, then each aggregate's own order.
            foreach (var domainEvent in domainEvents)
            {
                // GetAwaiter().GetResult() blocks until each handler finishes, so events are
                // handled one at a time and SaveChanges returns only after all of them complete.
                // If a handler throws, the exception propagates out of SaveChanges after the data
                // is already committed, and the events after it are not dispatched.
                _domainEventDispatcher.DispatchAsync(domainEvent).GetAwaiter().GetResult();
            }
        }

        // Returns the count that base.SaveChanges reported for written state entries, unaffected
        // by event dispatch.
        return result;
    }

    /// <summary>
    /// Walks every tracked entry and routes each entity whose base type is Entity&lt;TId&gt; for
    /// one of the listed id types to the shared stamping helper. Entities whose id type is not
    /// listed are never stamped, whatever their state. The branches differ only in the id type, so
    /// giving a new entity type timestamps means adding a branch with its id type here.
    /// </summary>
    private void UpdateTimestamps()
    {
        // Read once so every entity stamped in the same save gets the identical UTC value, and
        // CreatedAt and ModifiedAt of a new row match exactly.
        var now = DateTime.UtcNow;

        // Entries() runs change detection when automatic detection is on. Entities edited through
        // plain property assignments therefore already report Modified here and receive a new
        // ModifiedAt.
        foreach (var entry in ChangeTracker.Entries())
        {
            // Handle Entity timestamps
            if (entry.Entity is Entity<AccountId> entityAccount)
            {
                // The type test ignores entity state; the helper decides whether an Unchanged or
                // Deleted entry is left alone.
                UpdateEntityTimestamp(entry, entityAccount, now);
            }
            else if (entry.Entity is Entity<TransactionId> entityTransaction)
            {
                UpdateEntityTimestamp(entry, entityTransaction, now);
            }
            else if (entry.Entity is Entity<SplitId> entitySplit)
            {
                UpdateEntityTimestamp(entry, entitySplit, now);
            }
            else if (entry.Entity is Entity<CategoryId> entityCategory)
            {
                UpdateEntityTimestamp(entry, entityCategory, now);
            }
            else if (entry.Entity is Entity<TagId> entityTag)
            {
                UpdateEntityTimestamp(entry, entityTag, now);
            }
            else if (entry.Entity is Entity<PayeeId> entityPayee)
            {
                UpdateEntityTimestamp(entry, entityPayee, now);
            }
            else if (entry.Entity is Entity<ScheduledTransactionId> entityScheduledTransaction)
            {
                UpdateEntityTimestamp(entry, entityScheduledTransaction, now);
            }
            else if (entry.Entity is Entity<BillReminderId> entityBillReminder)
            {
                UpdateEntityTimestamp(entry, entityBillReminder, now);
            }
            else if (entry.Entity is Entity<BillPaymentId> entityBillPayment)
            {
                UpdateEntityTimestamp(entry, entityBillPayment, now);
            }
            else if (entry.Entity is Entity<BudgetId> entityBudget)
            {
                UpdateEntityTimestamp(entry, entityBudget, now);
            }
            else if (entry.Entity is Entity<BudgetCategoryId> entityBudgetCategory)
            {
                UpdateEntityTimestamp(entry, entityBudgetCategory, now);
            }
            else if (entry.Entity is Entity<VehicleId> entityVehicle)
            {
                UpdateEntityTimestamp(entry, entityVehicle, now);
            }
            else if (entry.Entity is Entity<MileageEntryId> entityMileageEntry)
            {
                UpdateEntityTimestamp(entry, entityMileageEntry, now);
            }
            else if (entry.Entity is Entity<CustomerId> entityCustomer)
            {
                UpdateEntityTimestamp(entry, entityCustomer, now);
            }
            else if (entry.Entity is Entity<ServiceId> entityService)
            {
                UpdateEntityTimestamp(entry, entityService, now);
            }
            else if (entry.Entity is Entity<InvoiceId> entityInvoice)
            {
                UpdateEntityTimestamp(entry, entityInvoice, now);
            }
            else if (entry.Entity is Entity<InvoiceLineItemId> entityInvoiceLineItem)
            {
                UpdateEntityTimestamp(entry, entityInvoiceLineItem, now);
            }
            else if (entry.Entity is Entity<InvoicePaymentId> entityInvoicePayment)
            {
                UpdateEntityTimestamp(entry, entityInvoicePayment, now);
            }
            else if (entry.Entity is Entity<InvoiceActivityId> entityInvoiceActivity)
            {
                UpdateEntityTimestamp(entry, entityInvoiceActivity, now);
            }
            else if (entry.Entity is Entity<RecurringInvoiceId> entityRecurringInvoice)
            {
                UpdateEntityTimestamp(entry, entityRecurringInvoice, now);
            }
            else if (entry.Entity is Entity<RecurringInvoiceLineItemId> entityRecurringInvoiceLineItem)
            {
                UpdateEntityTimestamp(entry, entityRecurringInvoiceLineItem, now);
            }
            else if (entry.Entity is Entity<AttachmentId> entityAttachment)
            {
                UpdateEntityTimestamp(entry, entityAttachment, now);
            }
            else if (entry.Entity is Entity<AttachmentLinkId> entityAttachmentLink)
            {
                UpdateEntityTimestamp(entry, entityAttachmentLink, now);
            }
            else if (entry.Entity is Entity<VendorId> entityVendor)
            {
                UpdateEntityTimestamp(entry, entityVendor, now);
            }
            else if (entry.Entity is Entity<RenlaRa.Domain.Investments.SecurityId> entitySecurity)
            {
                // Several id types here use their full namespace, while others rely on the using
                // directives. Both forms name the same types the DbSets use.
                UpdateEntityTimestamp(entry, entitySecurity, now);
            }
            else if (entry.Entity is Entity<RenlaRa.Domain.Investments.HoldingId> entityHolding)
            {
                UpdateEntityTimestamp(entry, entityHolding, now);
            }
            else if (entry.Entity is Entity<RenlaRa.Domain.Investments.PriceHistoryId> entityPriceHistory)
            {
                UpdateEntityTimestamp(entry, entityPriceHistory, now);
            }
            else if (entry.Entity is Entity<RenlaRa.Domain.Investments.InvestmentTransactionId> entityInvestmentTransaction)
            {
                UpdateEntityTimestamp(entry, entityInvestmentTransaction, now);
            }
            else if (entry.Entity is Entity<BankConnectionId> entityBankConnection)
            {
                UpdateEntityTimestamp(entry, entityBankConnection, now);
            }
            else if (entry.Entity is Entity<LinkedBankAccountId> entityLinkedBankAccount)
            {
                UpdateEntityTimestamp(entry, entityLinkedBankAccount, now);
            }
            else if (entry.Entity is Entity<PendingBankTransactionId> entityPendingBankTransaction)
            {
                UpdateEntityTimestamp(entry, entityPendingBankTransaction, now);
            }
            else if (entry.Entity is Entity<UserPreferenceId> entityUserPreference)
            {
                UpdateEntityTimestamp(entry, entityUserPreference, now);
            }
            else if (entry.Entity is Entity<RenlaRa.Domain.Settings.InstanceSettingId> entityInstanceSetting)
            {
                // Instance settings and secret metadata are stamped like any other entity, through
                // the same CreatedAt and ModifiedAt properties.
                UpdateEntityTimestamp(entry, entityInstanceSetting, now);
            }
            else if (entry.Entity is Entity<RenlaRa.Domain.Settings.InstanceSecretMetaId> entityInstanceSecretMeta)
            {
                UpdateEntityTimestamp(entry, entityInstanceSecretMeta, now);
            }
            else if (entry.Entity is Entity<CategoryScheduleCMappingId> entityCategoryScheduleCMapping)
            {
                UpdateEntityTimestamp(entry, entityCategoryScheduleCMapping, now);
            }
            else if (entry.Entity is Entity<ChatSessionId> entityChatSession)
            {
                UpdateEntityTimestamp(entry, entityChatSession, now);
            }
            else if (entry.Entity is Entity<ChatMessageId> entityChatMessage)
            {
                UpdateEntityTimestamp(entry, entityChatMessage, now);
            }
            else if (entry.Entity is Entity<RenlaRa.Domain.Amazon.AmazonCaptureId> entityAmazonCapture)
            {
                UpdateEntityTimestamp(entry, entityAmazonCapture, now);
            }
            else if (entry.Entity is Entity<RenlaRa.Domain.Amazon.AmazonInvoiceId> entityAmazonInvoice)
            {
                UpdateEntityTimestamp(entry, entityAmazonInvoice, now);
            }
            else if (entry.Entity is Entity<RenlaRa.Domain.Amazon.AmazonInvoiceItemId> entityAmazonInvoiceItem)
            {
                UpdateEntityTimestamp(entry, entityAmazonInvoiceItem, now);
            }
            else if (entry.Entity is Entity<WalletConnectionId> entityWalletConnection)
            {
                UpdateEntityTimestamp(entry, entityWalletConnection, now);
            }
            else if (entry.Entity is Entity<BrokerConnectionId> entityBrokerConnection)
            {
                UpdateEntityTimestamp(entry, entityBrokerConnection, now);
            }
            else if (entry.Entity is Entity<RenlaRa.Domain.Investments.LinkedBrokerAccountId> entityLinkedBrokerAccount)
            {
                UpdateEntityTimestamp(entry, entityLinkedBrokerAccount, now);
            }
            else if (entry.Entity is Entity<RenlaRa.Domain.Amazon.AmazonChargeId> entityAmazonCharge)
            {
                UpdateEntityTimestamp(entry, entityAmazonCharge, now);
            }
            else if (entry.Entity is Entity<TransferLinkId> entityTransferLink)
            {
                // Transfer links and patterns take part in timestamping, but CollectDomainEvents
                // has no branch for their id types, so they never contribute events.
                UpdateEntityTimestamp(entry, entityTransferLink, now);
            }
            else if (entry.Entity is Entity<TransferPatternId> entityTransferPattern)
            {
                UpdateEntityTimestamp(entry, entityTransferPattern, now);
            }
            else if (entry.Entity is Entity<RenlaRa.Domain.Import.BankStatementTemplateId> entityBankStatementTemplate)
            {
                UpdateEntityTimestamp(entry, entityBankStatementTemplate, now);
            }
            else if (entry.Entity is Entity<RenlaRa.Domain.StatementExtractor.StatementParserId> entityStatementParser)
            {
                UpdateEntityTimestamp(entry, entityStatementParser, now);
            }
            else if (entry.Entity is Entity<RenlaRa.Domain.StatementExtractor.StatementParserVersionId> entityStatementParserVersion)
            {
                UpdateEntityTimestamp(entry, entityStatementParserVersion, now);
            }
            else if (entry.Entity is Entity<RenlaRa.Domain.Subscriptions.DetectedSubscriptionId> entityDetectedSubscription)
            {
                UpdateEntityTimestamp(entry, entityDetectedSubscription, now);
            }
            else if (entry.Entity is Entity<RenlaRa.Domain.RealEstate.PropertyValuationId> entityPropertyValuation)
            {
                UpdateEntityTimestamp(entry, entityPropertyValuation, now);
            }
            else if (entry.Entity is Entity<RenlaRa.Domain.Statements.StatementFetchProfileId> entityStatementFetchProfile)
            {
                // This is the last branch. An entity that matches none of the tests above passes
                // through the loop untouched.
                UpdateEntityTimestamp(entry, entityStatementFetchProfile, now);
            }
        }
    }

    /// <summary>
    /// Writes audit timestamps through the change-tracking entry rather than the entity object,
    /// looking properties up by name. Every entity type routed here must map properties named
    /// CreatedAt and ModifiedAt. The entity argument only fixes TId for the call and is not read
    /// inside.
    /// </summary>
    private static void UpdateEntityTimestamp<TId>(Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry entry, Entity<TId> entity, DateTime now)
    {
        // CreatedAt is only considered for new rows, so it does not change on later updates.
        if (entry.State == EntityState.Added)
        {
            // Reads the tracked current value by name, which also covers a property with a
            // non-public setter or a shadow property.
            var createdAtProperty = entry.Property("CreatedAt");
            // Only fills CreatedAt when it is still default(DateTime), which keeps any value the
            // caller set explicitly. A null value in a nullable column does not match the DateTime
            // pattern and is left as is. Example: a new entity with an unset CreatedAt gets now;
            // one created with a specific earlier time keeps it.
            if (createdAtProperty.CurrentValue is DateTime dt && dt == default)
            {
                // Sets the tracked value, which is written in the same INSERT that
                // base.SaveChanges is about to issue.
                createdAtProperty.CurrentValue = now;
            }
        }

        // Added as well as Modified, so a brand-new row also carries a ModifiedAt equal to its
        // creation stamp. Deleted and Unchanged entries are skipped.
        if (entry.State == EntityState.Added || entry.State == EntityState.Modified)
        {
            // Overwrites any value the caller set, so ModifiedAt always reflects the save time for
            // added or modified rows.
            entry.Property("ModifiedAt").CurrentValue = now;
        }
    }

    /// <summary>
    /// Gathers the pending events from every tracked aggregate root whose id type is listed, then
    /// empties each aggregate's list. The state check is absent, so Unchanged and Deleted
    /// aggregates also give up their events. This list is shorter than the timestamp list; for
    /// example, SplitId and ChatMessageId are stamped there but have no branch here, so entities
    /// with those ids contribute no events.
    /// </summary>
    private List<IDomainEvent> CollectDomainEvents()
    {
        // A fresh list per call; it is the only place the events survive once the aggregates are
        // cleared.
        var domainEvents = new List<IDomainEvent>();

        // Uses the same change-tracker enumeration as UpdateTimestamps, so only entities attached
        // to this context are seen. An aggregate that raised events but was never attached is not
        // visited.
        foreach (var entry in ChangeTracker.Entries())
        {
            // Like the timestamp chain, each branch differs only by id type, and the first
            // matching test handles the entity.
            if (entry.Entity is AggregateRoot<AccountId> aggregateRootAccount)
            {
                // AddRange copies the current events into the local list before ClearDomainEvents
                // runs, so clearing the aggregate does not remove them from what is returned.
                domainEvents.AddRange(aggregateRootAccount.DomainEvents);
                // Clearing here means a second SaveChanges on the same context does not pick up
                // and dispatch the same events again.
                aggregateRootAccount.ClearDomainEvents();
            }
            else if (entry.Entity is AggregateRoot<TransactionId> aggregateRootTransaction)
            {
                domainEvents.AddRange(aggregateRootTransaction.DomainEvents);
                aggregateRootTransaction.ClearDomainEvents();
            }
            else if (entry.Entity is AggregateRoot<CategoryId> aggregateRootCategory)
            {
                domainEvents.AddRange(aggregateRootCategory.DomainEvents);
                aggregateRootCategory.ClearDomainEvents();
            }
            else if (entry.Entity is AggregateRoot<TagId> aggregateRootTag)
            {
                domainEvents.AddRange(aggregateRootTag.DomainEvents);
                aggregateRootTag.ClearDomainEvents();
            }
            else if (entry.Entity is AggregateRoot<PayeeId> aggregateRootPayee)
            {
                domainEvents.AddRange(aggregateRootPayee.DomainEvents);
                aggregateRootPayee.ClearDomainEvents();
            }
            else if (entry.Entity is AggregateRoot<ScheduledTransactionId> aggregateRootScheduledTransaction)
            {
                domainEvents.AddRange(aggregateRootScheduledTransaction.DomainEvents);
                aggregateRootScheduledTransaction.ClearDomainEvents();
            }
            else if (entry.Entity is AggregateRoot<BillReminderId> aggregateRootBillReminder)
            {
                domainEvents.AddRange(aggregateRootBillReminder.DomainEvents);
                aggregateRootBillReminder.ClearDomainEvents();
            }
            else if (entry.Entity is AggregateRoot<BudgetId> aggregateRootBudget)
            {
                domainEvents.AddRange(aggregateRootBudget.DomainEvents);
                aggregateRootBudget.ClearDomainEvents();
            }
            else if (entry.Entity is AggregateRoot<VehicleId> aggregateRootVehicle)
            {
                domainEvents.AddRange(aggregateRootVehicle.DomainEvents);
                aggregateRootVehicle.ClearDomainEvents();
            }
            else if (entry.Entity is AggregateRoot<MileageEntryId> aggregateRootMileageEntry)
            {
                domainEvents.AddRange(aggregateRootMileageEntry.DomainEvents);
                aggregateRootMileageEntry.ClearDomainEvents();
            }
            else if (entry.Entity is AggregateRoot<CustomerId> aggregateRootCustomer)
            {
                domainEvents.AddRange(aggregateRootCustomer.DomainEvents);
                aggregateRootCustomer.ClearDomainEvents();
            }
            else if (entry.Entity is AggregateRoot<RenlaRa.Domain.Services.ServiceId> aggregateRootService)
            {
                // Service and invoice id types are written with their full namespace; they match
                // the same types the DbSets use.
                domainEvents.AddRange(aggregateRootService.DomainEvents);
                aggregateRootService.ClearDomainEvents();
            }
            else if (entry.Entity is AggregateRoot<RenlaRa.Domain.Invoicing.InvoiceId> aggregateRootInvoice)
            {
                domainEvents.AddRange(aggregateRootInvoice.DomainEvents);
                aggregateRootInvoice.ClearDomainEvents();
            }
            else if (entry.Entity is AggregateRoot<RenlaRa.Domain.Invoicing.RecurringInvoiceId> aggregateRootRecurringInvoice)
            {
                domainEvents.AddRange(aggregateRootRecurringInvoice.DomainEvents);
                aggregateRootRecurringInvoice.ClearDomainEvents();
            }
            else if (entry.Entity is AggregateRoot<AttachmentId> aggregateRootAttachment)
            {
                domainEvents.AddRange(aggregateRootAttachment.DomainEvents);
                aggregateRootAttachment.ClearDomainEvents();
            }
            else if (entry.Entity is AggregateRoot<VendorId> aggregateRootVendor)
            {
                domainEvents.AddRange(aggregateRootVendor.DomainEvents);
                aggregateRootVendor.ClearDomainEvents();
            }
            else if (entry.Entity is AggregateRoot<RenlaRa.Domain.Investments.SecurityId> aggregateRootSecurity)
            {
                domainEvents.AddRange(aggregateRootSecurity.DomainEvents);
                aggregateRootSecurity.ClearDomainEvents();
            }
            else if (entry.Entity is AggregateRoot<RenlaRa.Domain.Investments.HoldingId> aggregateRootHolding)
            {
                domainEvents.AddRange(aggregateRootHolding.DomainEvents);
                aggregateRootHolding.ClearDomainEvents();
            }
            else if (entry.Entity is AggregateRoot<RenlaRa.Domain.Investments.InvestmentTransactionId> aggregateRootInvestmentTransaction)
            {
                domainEvents.AddRange(aggregateRootInvestmentTransaction.DomainEvents);
                aggregateRootInvestmentTransaction.ClearDomainEvents();
            }
            else if (entry.Entity is AggregateRoot<BankConnectionId> aggregateRootBankConnection)
            {
                domainEvents.AddRange(aggregateRootBankConnection.DomainEvents);
                aggregateRootBankConnection.ClearDomainEvents();
            }
            else if (entry.Entity is AggregateRoot<UserPreferenceId> aggregateRootUserPreference)
            {
                domainEvents.AddRange(aggregateRootUserPreference.DomainEvents);
                aggregateRootUserPreference.ClearDomainEvents();
            }
            else if (entry.Entity is AggregateRoot<RenlaRa.Domain.Settings.InstanceSettingId> aggregateRootInstanceSetting)
            {
                domainEvents.AddRange(aggregateRootInstanceSetting.DomainEvents);
                aggregateRootInstanceSetting.ClearDomainEvents();
            }
            else if (entry.Entity is AggregateRoot<RenlaRa.Domain.Settings.InstanceSecretMetaId> aggregateRootInstanceSecretMeta)
            {
                // Secret metadata aggregates take part in event collection like the other settings
                // aggregates.
                domainEvents.AddRange(aggregateRootInstanceSecretMeta.DomainEvents);
                aggregateRootInstanceSecretMeta.ClearDomainEvents();
            }
            else if (entry.Entity is AggregateRoot<CategoryScheduleCMappingId> aggregateRootCategoryScheduleCMapping)
            {
                domainEvents.AddRange(aggregateRootCategoryScheduleCMapping.DomainEvents);
                aggregateRootCategoryScheduleCMapping.ClearDomainEvents();
            }
            else if (entry.Entity is AggregateRoot<ChatSessionId> aggregateRootChatSession)
            {
                domainEvents.AddRange(aggregateRootChatSession.DomainEvents);
                aggregateRootChatSession.ClearDomainEvents();
            }
            else if (entry.Entity is AggregateRoot<RenlaRa.Domain.Amazon.AmazonCaptureId> aggregateRootAmazonCapture)
            {
                domainEvents.AddRange(aggregateRootAmazonCapture.DomainEvents);
                aggregateRootAmazonCapture.ClearDomainEvents();
            }
            else if (entry.Entity is AggregateRoot<RenlaRa.Domain.Investments.WalletConnectionId> aggregateRootWalletConnection)
            {
                domainEvents.AddRange(aggregateRootWalletConnection.DomainEvents);
                aggregateRootWalletConnection.ClearDomainEvents();
            }
            else if (entry.Entity is AggregateRoot<RenlaRa.Domain.Investments.BrokerConnectionId> aggregateRootBrokerConnection)
            {
                domainEvents.AddRange(aggregateRootBrokerConnection.DomainEvents);
                aggregateRootBrokerConnection.ClearDomainEvents();
            }
            else if (entry.Entity is AggregateRoot<RenlaRa.Domain.Amazon.AmazonChargeId> aggregateRootAmazonCharge)
            {
                domainEvents.AddRange(aggregateRootAmazonCharge.DomainEvents);
                aggregateRootAmazonCharge.ClearDomainEvents();
            }
            else if (entry.Entity is AggregateRoot<RenlaRa.Domain.Import.BankStatementTemplateId> aggregateRootBankStatementTemplate)
            {
                domainEvents.AddRange(aggregateRootBankStatementTemplate.DomainEvents);
                aggregateRootBankStatementTemplate.ClearDomainEvents();
            }
            else if (entry.Entity is AggregateRoot<RenlaRa.Domain.StatementExtractor.StatementParserId> aggregateRootStatementParser)
            {
                domainEvents.AddRange(aggregateRootStatementParser.DomainEvents);
                aggregateRootStatementParser.ClearDomainEvents();
            }
            else if (entry.Entity is AggregateRoot<RenlaRa.Domain.Subscriptions.DetectedSubscriptionId> aggregateRootDetectedSubscription)
            {
                domainEvents.AddRange(aggregateRootDetectedSubscription.DomainEvents);
                aggregateRootDetectedSubscription.ClearDomainEvents();
            }
            else if (entry.Entity is AggregateRoot<RenlaRa.Domain.RealEstate.PropertyValuationId> aggregateRootPropertyValuation)
            {
                domainEvents.AddRange(aggregateRootPropertyValuation.DomainEvents);
                aggregateRootPropertyValuation.ClearDomainEvents();
            }
            else if (entry.Entity is AggregateRoot<RenlaRa.Domain.Statements.StatementFetchProfileId> aggregateRootStatementFetchProfile)
            {
                // This is the last branch. Aggregates keyed by any other id type keep their events
                // uncollected in memory.
                domainEvents.AddRange(aggregateRootStatementFetchProfile.DomainEvents);
                aggregateRootStatementFetchProfile.ClearDomainEvents();
            }
        }

        // Returns an empty list when no tracked aggregate had events, which SaveChanges checks
        // through Count before dispatching.
        return domainEvents;
    }
}
