/*
 * Describes the whole SQLite schema as an Entity Framework Core model: each entity type by its
 * full name, its columns with their SQLite storage classes, keys, indexes, complex and owned value
 * objects, and foreign keys with their delete rules. Build does all the work on a ModelBuilder the
 * caller supplies, and BuildModel only forwards to it, so the snapshot and any other caller share
 * one definition. The body runs in three passes that must stay in this order. First come each
 * entity's own columns, keys, indexes and table. Then blocks reopen the same names to add owned
 * types and relationships. Last come the principal-side collection navigations those relationships
 * created.
 */
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using RenlaRa.Infrastructure.Data;

#nullable disable

namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations
{
    // The model as the last migration leaves it. Migrations whose own operations need a model (the
    // SQLite table rebuilds) build theirs from it.
    partial class RenlaRaDbContextModelSnapshot
    {
        /// <summary>
        /// Entity Framework Core asks a snapshot for its model through this override. It forwards
        /// to Build, so the override and the static entry point cannot describe different schemas.
        /// A change to a table belongs in Build, not here.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder) => Build(modelBuilder);

        /// <summary>
        /// Static and internal, so code in this assembly can apply the same model to a ModelBuilder
        /// of its own without creating a snapshot instance. It only configures the builder it is
        /// handed and returns nothing, and the caller keeps ownership of that builder. No fields
        /// are read or written, so each call replays the full configuration from the beginning.
        /// </summary>
        internal static void Build(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder.HasAnnotation("ProductVersion", "10.0.15");

            // First pass. Each Entity call names its type by a full-name string rather than a
            // generic argument, and its lambda adds columns, the key, indexes and the table name.
            // Entity types that have relationships or owned values are opened again further down,
            // and those later blocks extend the types declared here.
            modelBuilder.Entity("RenlaRa.Domain.AI.AISettings", b =>
                {
                    // Guid keys are stored in a TEXT column throughout this model. No value
                    // generation is declared on this key, unlike the integer key of SharedSetting,
                    // so each row must arrive with its Guid already set.
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    // Every bool in this model lands in an INTEGER column because SQLite has no
                    // boolean type. The stored values are 0 and 1, and raw SQL has to compare
                    // against those numbers.
                    b.Property<bool>("AllowAIToCreateCategories")
                        .HasColumnType("INTEGER");

                    // A double in a REAL column is held as binary floating point, so a threshold
                    // such as 0.85 is stored approximately. The decimal columns elsewhere are
                    // stored as TEXT and keep their exact digits.
                    b.Property<double>("AutoApplyConfidenceThreshold")
                        .HasColumnType("REAL");

                    // The enable flags for categorization and each provider are independent
                    // required columns. The table has no rule that at least one provider is on, or
                    // that a provider's key is present when its flag is 1.
                    b.Property<bool>("CategorizationEnabled")
                        .HasColumnType("INTEGER");

                    // The limit of 1000 characters is declared in the model only. SQLite does not
                    // enforce lengths on TEXT columns, so a longer value would still be stored;
                    // this holds for every HasMaxLength in this file.
                    b.Property<string>("ClaudeApiKey")
                        .HasMaxLength(1000)
                        .HasColumnType("TEXT");

                    b.Property<bool>("ClaudeEnabled")
                        .HasColumnType("INTEGER");

                    b.Property<int>("CloudProviderConcurrency")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("GeminiApiKey")
                        .HasMaxLength(1000)
                        .HasColumnType("TEXT");

                    b.Property<bool>("GeminiEnabled")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("LocalLlamaEnabled")
                        .HasColumnType("INTEGER");

                    // An optional string, so NULL and an empty string are two different stored
                    // values in this column.
                    b.Property<string>("LocalLlamaModelPath")
                        .HasMaxLength(1000)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("OpenAIApiKey")
                        .HasMaxLength(1000)
                        .HasColumnType("TEXT");

                    b.Property<bool>("OpenAIEnabled")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("PdfExtractionServiceEnabled")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("PdfTemplatesEnabled")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("PreferCloudOverLocalLLM")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("UseParallelCloudProcessing")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("UseSimplePdfExtraction")
                        .HasColumnType("INTEGER");

                    // Version is a plain integer column on this entity. It is not marked as a
                    // concurrency token here, unlike on PayeeMaster, Tag, Customer, Holding and
                    // several others.
                    b.Property<int>("Version")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("XGBoostServiceEnabled")
                        .HasColumnType("INTEGER");

                    // A single-column primary key on Id. SQLite builds a unique index for a
                    // non-integer primary key by itself, which is why no separate index on Id is
                    // declared.
                    b.HasKey("Id");

                    // The second argument is the schema, passed as null because SQLite has no
                    // schemas. Every ToTable call in this first pass follows the same pattern.
                    b.ToTable("AISettings", (string)null);
                });

            // One row per usage event, with the token counts and the cost in separate columns.
            // Nothing in the model ties TotalTokens to the other two, so the database accepts 120
            // input and 30 output tokens with a total other than 150.
            modelBuilder.Entity("RenlaRa.Domain.AI.AIUsageRecord", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    // CreatedAt and ModifiedAt appear as required DateTime columns on most
                    // entities. The database fills in neither, since no default or value
                    // generation is declared for them.
                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    // Cost declares scale 6 rather than the 2 used for money elsewhere, so a value
                    // like 0.000375 fits the declared facets. Stored as TEXT, the decimal keeps
                    // the digits it had when written.
                    b.Property<decimal>("EstimatedCostUsd")
                        .HasPrecision(18, 6)
                        .HasColumnType("TEXT");

                    // Stored as a bare integer, so only the number reaches the table and its
                    // meaning lives in code. Renumbering values on the code side changes what
                    // existing rows mean.
                    b.Property<int>("Feature")
                        .HasColumnType("INTEGER");

                    b.Property<int>("InputTokens")
                        .HasColumnType("INTEGER");

                    // IsRequired makes the column NOT NULL. An empty string still satisfies it,
                    // because SQLite only rejects NULL here.
                    b.Property<string>("ModelName")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    // OccurredAt is kept apart from CreatedAt, so the time an event happened and
                    // the time its row was written can differ. Only OccurredAt is indexed, which
                    // serves range reads over a period; equal timestamps are allowed.
                    b.Property<DateTime>("OccurredAt")
                        .HasColumnType("TEXT");

                    b.Property<int>("OutputTokens")
                        .HasColumnType("INTEGER");

                    b.Property<string>("ProviderName")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<int>("TotalTokens")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Version")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("OccurredAt");

                    b.ToTable("AIUsageRecords", (string)null);
                });

            // Account is configured in two places. This block holds its own columns and two
            // complex Money values, and a block in the second pass reopens the same name to add
            // the owned AccountNumber and Institution. Those owned values are also stored in the
            // Accounts table.
            modelBuilder.Entity("RenlaRa.Domain.Accounts.Account", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<int>("AccountType")
                        .HasColumnType("INTEGER");

                    b.Property<string>("AccountUrl")
                        .HasMaxLength(2000)
                        .HasColumnType("TEXT");

                    // BankConnectionId, BusinessId and GroupId are nullable Guids with no
                    // relationship declared anywhere in this model. They are plain columns without
                    // foreign key constraints, so a value naming a missing row is not rejected.
                    b.Property<Guid?>("BankConnectionId")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("BusinessId")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    // Account keeps a currency code of its own next to the currency columns inside
                    // CurrentBalance and OpeningBalance. The model has no rule that the three
                    // agree, so one row can hold three different codes.
                    b.Property<string>("Currency")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("TEXT");

                    b.Property<int>("DisplayOrder")
                        .HasColumnType("INTEGER");

                    b.Property<int>("FinancialClass")
                        .HasColumnType("INTEGER");

                    b.Property<Guid?>("GroupId")
                        .HasColumnType("TEXT");

                    b.Property<bool>("IncludeInNetWorth")
                        .HasColumnType("INTEGER");

                    // Capped at 260 characters in the model. Like every length in this file, the
                    // cap is declared here and is not checked by SQLite.
                    b.Property<string>("LastStatementFileName")
                        .HasMaxLength(260)
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("LastSyncDate")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<bool>("NegateStatementAmounts")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Notes")
                        .HasMaxLength(4000)
                        .HasColumnType("TEXT");

                    // DateOnly is also stored as TEXT, but it holds only the date part. The
                    // DateTime columns of the same row carry a time as well.
                    b.Property<DateOnly>("OpeningDate")
                        .HasColumnType("TEXT");

                    // Plain TEXT with no declared maximum, the same as UserNameEncrypted below.
                    // The model gives the column no structure beyond being text.
                    b.Property<string>("PasswordEncrypted")
                        .HasColumnType("TEXT");

                    // ShowInBanking and IncludeInNetWorth are required bools with no database
                    // default. This differs from the defaulted flags on Customer and
                    // RecurringInvoice.
                    b.Property<bool>("ShowInBanking")
                        .HasColumnType("INTEGER");

                    b.Property<string>("StatementDownloadFolder")
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<int>("Status")
                        .HasColumnType("INTEGER");

                    // Free-form text with no length or structure in the model. The database sees
                    // ordinary text, so nothing checks what the column holds.
                    b.Property<string>("TypeSpecificDataJson")
                        .HasColumnType("TEXT");

                    b.Property<int>("UsageType")
                        .HasColumnType("INTEGER");

                    b.Property<string>("UserNameEncrypted")
                        .HasColumnType("TEXT");

                    b.Property<int>("Version")
                        .HasColumnType("INTEGER");

                    // The CurrentBalance value is mapped into two columns of the Accounts row
                    // itself, with no key or table of its own. The Dictionary<string, object> type
                    // together with the name ending in #Money identify the complex type by name
                    // rather than by its CLR class.
                    b.ComplexProperty(typeof(Dictionary<string, object>), "CurrentBalance", "RenlaRa.Domain.Accounts.Account.CurrentBalance#Money", b1 =>
                        {
                            // IsRequired on the complex value means it can never be absent. Both
                            // of its columns are NOT NULL, so no account row can exist without a
                            // current balance.
                            b1.IsRequired();

                            // HasColumnName gives the amount the bare name CurrentBalance and the
                            // currency a suffixed name. Without these calls the columns would get
                            // convention names built from the property and member, so editing
                            // these names renames real columns.
                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("TEXT")
                                .HasColumnName("CurrentBalance");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("CurrentBalanceCurrency");
                        });

                    // OpeningBalance repeats the same two-column pattern under its own names.
                    // Every Money complex value in this model follows it: an amount at precision
                    // 18 and scale 2, plus a required currency of at most three characters.
                    b.ComplexProperty(typeof(Dictionary<string, object>), "OpeningBalance", "RenlaRa.Domain.Accounts.Account.OpeningBalance#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("TEXT")
                                .HasColumnName("OpeningBalance");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("OpeningBalanceCurrency");
                        });

                    b.HasKey("Id");

                    // Non-unique indexes on Name and on Status. Two accounts may share a name,
                    // since nothing here makes Name unique.
                    b.HasIndex("Name");

                    b.HasIndex("Status");

                    b.ToTable("Accounts", (string)null);
                });

            // A capture has both a signature and a content hash, but only CaptureSignature has a
            // unique index. Two captures with the same HtmlContentHash and different signatures
            // are therefore both accepted.
            modelBuilder.Entity("RenlaRa.Domain.Amazon.AmazonCapture", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("AmountCharged")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");

                    b.Property<string>("CaptureSignature")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CapturedAt")
                        .HasColumnType("TEXT");

                    // CardLast4 is optional and capped at 4 characters on captures, charges,
                    // invoices and orders alike.
                    b.Property<string>("CardLast4")
                        .HasMaxLength(4)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("HtmlContentHash")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("InvoiceDate")
                        .HasColumnType("TEXT");

                    // The match fields are all nullable, so an unmatched capture holds NULL in
                    // MatchConfidence, MatchedAt and MatchedTransactionId. The model does not
                    // require them to be set together.
                    b.Property<int?>("MatchConfidence")
                        .HasColumnType("INTEGER");

                    b.Property<string>("MatchNotes")
                        .HasMaxLength(1000)
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("MatchedAt")
                        .HasColumnType("TEXT");

                    // No relationship is declared for MatchedTransactionId. Deleting the
                    // transaction it names leaves this Guid unchanged.
                    b.Property<Guid?>("MatchedTransactionId")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("OrderId")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<string>("ShipmentId")
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<int>("Status")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Version")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    // A second capture with an existing CaptureSignature fails on insert with a
                    // constraint error, which makes the signature the duplicate check for
                    // captures. SQLite compares TEXT with binary collation by default, so two
                    // signatures that differ only in letter case count as distinct.
                    b.HasIndex("CaptureSignature")
                        .IsUnique();

                    // OrderId is indexed but not unique, so several captures may refer to the same
                    // order id.
                    b.HasIndex("OrderId");

                    b.ToTable("AmazonCaptures", (string)null);
                });

            // Charges reach orders only through the AmazonChargeOrder join entity below. This
            // entity has no order column of its own.
            modelBuilder.Entity("RenlaRa.Domain.Amazon.AmazonCharge", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<string>("CardLast4")
                        .HasMaxLength(4)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("ChargeAmount")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("ChargeDate")
                        .HasColumnType("TEXT");

                    // ChargeIdentifier is required and indexed but, unlike the capture and order
                    // signatures, not unique. The same identifier may appear on more than one
                    // charge row.
                    b.Property<string>("ChargeIdentifier")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    // Currency is an optional plain string rather than part of a Money value.
                    // ChargeAmount next to it is a bare decimal with no currency of its own.
                    b.Property<string>("Currency")
                        .HasMaxLength(3)
                        .HasColumnType("TEXT");

                    // ImportedAt is a required DateTime separate from CreatedAt, and the database
                    // assigns neither of them.
                    b.Property<DateTime>("ImportedAt")
                        .HasColumnType("TEXT");

                    b.Property<int?>("MatchConfidence")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime?>("MatchedAt")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("MatchedTransactionId")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("PaymentMethod")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("TransactionType")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<int>("Version")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("ChargeIdentifier");

                    // The index on MatchedTransactionId serves finding the charges matched to one
                    // transaction. No filter is declared, so rows holding NULL are indexed too.
                    b.HasIndex("MatchedTransactionId");

                    b.ToTable("AmazonCharges", (string)null);
                });

            // A pure join entity with two Guid columns and nothing else. The composite key on
            // (ChargeId, OrderId) identifies the row and forbids linking the same charge to the
            // same order twice. One charge may still link to many orders, and one order to many
            // charges.
            modelBuilder.Entity("RenlaRa.Domain.Amazon.AmazonChargeOrder", b =>
                {
                    b.Property<Guid>("ChargeId")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("OrderId")
                        .HasColumnType("TEXT");

                    b.HasKey("ChargeId", "OrderId");

                    // The key's index starts with ChargeId, so it serves lookups by charge. This
                    // second index on OrderId serves lookups from the order side, which the key's
                    // index cannot do.
                    b.HasIndex("OrderId");

                    b.ToTable("AmazonChargeOrders", (string)null);
                });

            // Invoice rows hang off a capture through CaptureId. The cascade rule between them is
            // declared in the second pass.
            modelBuilder.Entity("RenlaRa.Domain.Amazon.AmazonInvoice", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    // CaptureId is a required Guid, so every invoice names a capture. The foreign
                    // key declared later makes that capture row mandatory as well.
                    b.Property<Guid>("CaptureId")
                        .HasColumnType("TEXT");

                    b.Property<string>("CardLast4")
                        .HasMaxLength(4)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("InvoiceDate")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("OrderDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("OrderId")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<string>("ShipmentId")
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<string>("ShippingAddress")
                        .HasMaxLength(1000)
                        .HasColumnType("TEXT");

                    // ShippingCost, Subtotal, Tax and TotalCharged are stored independently. The
                    // model holds no rule that 10.00 plus 0.80 tax plus 2.00 shipping must appear
                    // as 12.80 in TotalCharged.
                    b.Property<decimal>("ShippingCost")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("Subtotal")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("Tax")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("TotalCharged")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("CaptureId");

                    b.HasIndex("OrderId");

                    b.ToTable("AmazonInvoices", (string)null);
                });

            // SuggestedCategoryId has no relationship declared. It is a loose Guid that can
            // outlive the category it names.
            modelBuilder.Entity("RenlaRa.Domain.Amazon.AmazonInvoiceItem", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<string>("ASIN")
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(1000)
                        .HasColumnType("TEXT");

                    b.Property<Guid>("InvoiceId")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    // Quantity is an int here, while invoice line quantities elsewhere are
                    // decimals at scale 4. Fractional quantities cannot be stored on this row.
                    b.Property<int>("Quantity")
                        .HasColumnType("INTEGER");

                    b.Property<string>("SellerName")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("SuggestedCategoryId")
                        .HasColumnType("TEXT");

                    // UnitPrice and TotalPrice are both stored. Nothing checks that Quantity times
                    // UnitPrice equals TotalPrice, so 3 at 4.50 beside a total of 13.00 is
                    // accepted.
                    b.Property<decimal>("TotalPrice")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("UnitPrice")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("InvoiceId");

                    b.ToTable("AmazonInvoiceItems", (string)null);
                });

            // OrderSignature, not OrderId, carries the unique index. Two rows with the same
            // OrderId and different signatures are both accepted.
            modelBuilder.Entity("RenlaRa.Domain.Amazon.AmazonOrder", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<string>("CardLast4")
                        .HasMaxLength(4)
                        .HasColumnType("TEXT");

                    // The order-level CategoryId and ShippingCategoryId sit next to the per-item
                    // categories on AmazonOrderItem. None of them has a relationship to
                    // Categories.
                    b.Property<Guid?>("CategoryId")
                        .HasColumnType("TEXT");

                    b.Property<string>("CategoryPath")
                        .HasMaxLength(1000)
                        .HasColumnType("TEXT");

                    b.Property<string>("ChargeIdentifier")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("CostCenter")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("GrandTotal")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ImportedAt")
                        .HasColumnType("TEXT");

                    b.Property<int?>("MatchConfidence")
                        .HasColumnType("INTEGER");

                    b.Property<string>("MatchNotes")
                        .HasMaxLength(1000)
                        .HasColumnType("TEXT");

                    // MatchStatus is a required integer, so every order row holds a match status.
                    // The related MatchedAt, MatchedTransactionId and MatchConfidence stay
                    // nullable.
                    b.Property<int>("MatchStatus")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime?>("MatchedAt")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("MatchedTransactionId")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("OrderDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("OrderId")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<string>("OrderSignature")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    // PaymentAmount, GrandTotal, SubTotal, ShippingTotal and TaxTotal are separate
                    // stored decimals. No column is computed from the others.
                    b.Property<decimal>("PaymentAmount")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");

                    b.Property<string>("PaymentMethod")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("PurchaseOrderNumber")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    // ShipDate is a non-nullable DateOnly, so every order row holds a ship date
                    // and the column cannot be NULL.
                    b.Property<DateOnly>("ShipDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("ShipTo")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    // ShipmentId is required on orders but optional on captures and invoices,
                    // where an absent id is stored as NULL.
                    b.Property<string>("ShipmentId")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<string>("ShippingAddress")
                        .HasMaxLength(1000)
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("ShippingCategoryId")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("ShippingTotal")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");

                    b.Property<int>("Status")
                        .HasColumnType("INTEGER");

                    b.Property<decimal>("SubTotal")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("TaxTotal")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");

                    b.Property<int>("Version")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("MatchedTransactionId");

                    b.HasIndex("OrderId");

                    // A second order row with the same OrderSignature is rejected on insert, while
                    // OrderId above stays non-unique.
                    b.HasIndex("OrderSignature")
                        .IsUnique();

                    b.ToTable("AmazonOrders", (string)null);
                });

            // Items belong to an order through OrderId. The cascade from AmazonOrder is declared
            // in the second pass, and the OrderId index below serves loading an order's items.
            modelBuilder.Entity("RenlaRa.Domain.Amazon.AmazonOrderItem", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<string>("ASIN")
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    b.Property<string>("AmazonCategory")
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<bool>("CategoryAutoAssigned")
                        .HasColumnType("INTEGER");

                    b.Property<Guid?>("CategoryId")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("ItemTotal")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("OrderId")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProductTitle")
                        .IsRequired()
                        .HasMaxLength(1000)
                        .HasColumnType("TEXT");

                    b.Property<int>("Quantity")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Seller")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    // Tax, UnitPrice and ItemTotal are all stored per item. The database derives
                    // none of them from the others.
                    b.Property<decimal>("Tax")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("UnitPrice")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("OrderId");

                    b.ToTable("AmazonOrderItems", (string)null);
                });

            // Removal is recorded by both IsDeleted and DeletedAt, and the index on IsDeleted lets
            // reads filter on the flag. No constraint ties the two columns together.
            modelBuilder.Entity("RenlaRa.Domain.Attachments.Attachment", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    // ContentHash is indexed but not unique, so two attachment rows with the same
                    // content are allowed. The index only speeds up finding them.
                    b.Property<string>("ContentHash")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    // DeletedAt is nullable. A row with IsDeleted set to 1 and DeletedAt NULL is
                    // allowed, since no check ties the two.
                    b.Property<DateTime?>("DeletedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Description")
                        .HasMaxLength(2000)
                        .HasColumnType("TEXT");

                    b.Property<string>("FileExtension")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    b.Property<string>("FileName")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    // A long in an INTEGER column. SQLite integers are 64-bit, so sizes above 2 GB
                    // fit without overflow.
                    b.Property<long>("FileSize")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsDeleted")
                        .HasColumnType("INTEGER");

                    b.Property<string>("MimeType")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("OcrProcessedAt")
                        .HasColumnType("TEXT");

                    // OcrText has no length limit in the model, and OcrProcessedAt is nullable. A
                    // row may hold NULL in both.
                    b.Property<string>("OcrText")
                        .HasColumnType("TEXT");

                    b.Property<int>("SourceType")
                        .HasColumnType("INTEGER");

                    b.Property<string>("StoragePath")
                        .IsRequired()
                        .HasMaxLength(1000)
                        .HasColumnType("TEXT");

                    // Thumbnail hash and path are both optional, so an attachment may have
                    // neither.
                    b.Property<string>("ThumbnailContentHash")
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    b.Property<string>("ThumbnailPath")
                        .HasMaxLength(1000)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("UploadedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Url")
                        .HasMaxLength(2000)
                        .HasColumnType("TEXT");

                    b.Property<int>("Version")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("ContentHash");

                    b.HasIndex("IsDeleted");

                    b.ToTable("Attachments", (string)null);
                });

            // Links an attachment to another entity through the pair (EntityType, EntityId). No
            // foreign key points at that target, because EntityId can name rows of different
            // tables depending on EntityType. Only AttachmentId has a relationship, a cascade
            // declared in the second pass.
            modelBuilder.Entity("RenlaRa.Domain.Attachments.AttachmentLink", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("AttachmentId")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<int>("DisplayOrder")
                        .HasColumnType("INTEGER");

                    b.Property<Guid>("EntityId")
                        .HasColumnType("TEXT");

                    // EntityType and LinkType are bare integers whose meaning is kept in code.
                    // Renumbering them changes what existing rows refer to.
                    b.Property<int>("EntityType")
                        .HasColumnType("INTEGER");

                    b.Property<int>("LinkType")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("LinkedAt")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Notes")
                        .HasMaxLength(2000)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("AttachmentId");

                    // EntityType leads this composite index. It serves finding every attachment
                    // of, say, entity type 3 with a given id, and also lookups by EntityType
                    // alone, but not by EntityId alone.
                    b.HasIndex("EntityType", "EntityId");

                    b.ToTable("AttachmentLinks", (string)null);
                });

            // Parent of LinkedBankAccount through the cascade declared later. Removing a
            // connection row removes its linked accounts and, one level further, their pending
            // bank transactions.
            modelBuilder.Entity("RenlaRa.Domain.Banking.BankConnection", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<string>("AccessTokenEncrypted")
                        .IsRequired()
                        .HasMaxLength(2000)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("InstitutionDomain")
                        .HasMaxLength(255)
                        .HasColumnType("TEXT");

                    b.Property<string>("InstitutionId")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<string>("InstitutionName")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    // LastAttemptedSync and LastSuccessfulSync are separate nullable timestamps. A
                    // connection that has tried but never succeeded holds a value in the first and
                    // NULL in the second.
                    b.Property<DateTime?>("LastAttemptedSync")
                        .HasColumnType("TEXT");

                    b.Property<string>("LastError")
                        .HasMaxLength(2000)
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("LastSuccessfulSync")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<int>("Provider")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Status")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime?>("TokenExpirationDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("UserId")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<int>("Version")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.ToTable("BankConnections", (string)null);
                });

            // Maps an external account to a connection, and optionally to an internal Account
            // through InternalAccountId. InternalAccountId has no relationship and therefore no
            // foreign key.
            modelBuilder.Entity("RenlaRa.Domain.Banking.LinkedBankAccount", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<string>("AccountType")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    // The balances here are nullable decimals rather than Money values, so NULL
                    // marks a balance that was not stored. The currency sits in the separate
                    // CurrencyCode column.
                    b.Property<decimal?>("AvailableBalance")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");

                    b.Property<Guid>("ConnectionId")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("CurrencyCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("CurrentBalance")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");

                    b.Property<string>("ExternalAccountId")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("InternalAccountId")
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsEnabled")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime?>("LastSyncDate")
                        .HasColumnType("TEXT");

                    // Mask and AccountType are required on linked bank accounts but optional on
                    // linked broker accounts.
                    b.Property<string>("Mask")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("Subtype")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<string>("SyncCursor")
                        .HasMaxLength(2000)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("InternalAccountId");

                    // The same external account id may appear under two connections, but only once
                    // under each. Because ConnectionId leads, this index also serves lookups by
                    // connection.
                    b.HasIndex("ConnectionId", "ExternalAccountId")
                        .IsUnique();

                    b.ToTable("LinkedBankAccounts", (string)null);
                });

            // Staging rows that carry two account ids: the linked account, which cascades from
            // LinkedBankAccount, and the internal account, which has no relationship. The proposed
            // match is recorded in several loose nullable columns.
            modelBuilder.Entity("RenlaRa.Domain.Banking.PendingBankTransaction", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT")
                        .HasColumnName("Id");

                    b.Property<decimal>("Amount")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");

                    // AssignedCategoryId, CreatedTransactionId, MatchedPayeeId and
                    // MatchedTransactionId have no relationships. They keep their values after the
                    // rows they name are deleted.
                    b.Property<Guid?>("AssignedCategoryId")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("CreatedTransactionId")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("Date")
                        .HasColumnType("TEXT");

                    b.Property<string>("ExternalTransactionId")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ImportedAt")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("InternalAccountId")
                        .HasColumnType("TEXT");

                    // IsPending has a database default of false and is marked value generated on
                    // add. An INSERT that leaves the column out stores 0.
                    b.Property<bool>("IsPending")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(false);

                    b.Property<Guid>("LinkedAccountId")
                        .HasColumnType("TEXT");

                    b.Property<int?>("MatchConfidencePercent")
                        .HasColumnType("INTEGER");

                    b.Property<string>("MatchReason")
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<string>("MatchType")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("MatchedPayeeId")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("MatchedTransactionId")
                        .HasColumnType("TEXT");

                    b.Property<string>("Memo")
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<string>("MerchantName")
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("PayeeName")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<string>("PlaidCategory")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("ProcessedAt")
                        .HasColumnType("TEXT");

                    b.Property<int>("Status")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    // The indexes on Date, InternalAccountId, LinkedAccountId and Status each
                    // serve filtering by one column.
                    b.HasIndex("Date");

                    b.HasIndex("InternalAccountId");

                    b.HasIndex("LinkedAccountId");

                    b.HasIndex("Status");

                    // The same ExternalTransactionId may arrive under two linked accounts, but a
                    // repeat under one of them is rejected with a constraint error. Its leading
                    // column also covers lookups by LinkedAccountId.
                    b.HasIndex("LinkedAccountId", "ExternalTransactionId")
                        .IsUnique();

                    b.ToTable("PendingBankTransactions", (string)null);
                });

            // Pairs an outgoing and an incoming transaction with their accounts. None of the four
            // Guids has a relationship, so the row stays when either transaction is deleted.
            modelBuilder.Entity("RenlaRa.Domain.Banking.TransferLink", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    // Amount declares no precision while AmountDifference declares 18 and 2. Both
                    // are TEXT, so each stored value keeps the digits its decimal had when
                    // written.
                    b.Property<decimal>("Amount")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("AmountDifference")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");

                    b.Property<int?>("ConfidenceScore")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime?>("ConfirmedAt")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    // DetectedAccountsPayload, MatchMethod and MatchReason are unbounded TEXT.
                    b.Property<string>("DetectedAccountsPayload")
                        .HasColumnType("TEXT");

                    b.Property<string>("IncomingAccountHint")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<Guid>("IncomingAccountId")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("IncomingTransactionId")
                        .HasColumnType("TEXT");

                    b.Property<string>("MatchMethod")
                        .HasColumnType("TEXT");

                    b.Property<string>("MatchReason")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("OutgoingAccountHint")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<Guid>("OutgoingAccountId")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("OutgoingTransactionId")
                        .HasColumnType("TEXT");

                    // TransactionDaysApart and AmountDifference are ordinary stored columns. The
                    // database computes nothing from the two linked transactions.
                    b.Property<int?>("TransactionDaysApart")
                        .HasColumnType("INTEGER");

                    b.Property<int>("TransferStatus")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("IncomingTransactionId");

                    b.HasIndex("OutgoingTransactionId");

                    b.ToTable("TransferLinks", (string)null);
                });

            // The index on (OutgoingAccountId, IncomingAccountId, NormalizedPayeePattern) is not
            // unique. The same account pair and pattern may be stored twice, and lookups that do
            // not fix OutgoingAccountId cannot use the index.
            modelBuilder.Entity("RenlaRa.Domain.Banking.TransferPattern", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<int>("Count")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<int>("DateOffsetDays")
                        .HasColumnType("INTEGER");

                    b.Property<Guid>("IncomingAccountId")
                        .HasColumnType("TEXT");

                    b.Property<string>("IncomingPayeePattern")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("IncomingTransactionIdSample")
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsActive")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime?>("LastUsedAt")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("NormalizedPayeePattern")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<Guid>("OutgoingAccountId")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("OutgoingTransactionIdSample")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("OutgoingAccountId", "IncomingAccountId", "NormalizedPayeePattern");

                    b.ToTable("TransferPatterns", (string)null);
                });

            // The payment's Amount is a Money complex value stored in columns Amount and
            // AmountCurrency of this row. The payment belongs to a BillReminder through
            // BillReminderId, with a cascade declared later.
            modelBuilder.Entity("RenlaRa.Domain.Billing.BillPayment", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("BillReminderId")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("DueDate")
                        .HasColumnType("TEXT");

                    // LinkedTransactionId has no relationship, so linking a payment to a
                    // transaction adds no constraint.
                    b.Property<Guid?>("LinkedTransactionId")
                        .HasColumnType("TEXT");

                    // Method is a bare integer code, and the database does not restrict its range.
                    b.Property<int>("Method")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Notes")
                        .HasMaxLength(2000)
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("PaidDate")
                        .HasColumnType("TEXT");

                    b.ComplexProperty(typeof(Dictionary<string, object>), "Amount", "RenlaRa.Domain.Billing.BillPayment.Amount#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("TEXT")
                                .HasColumnName("Amount");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("AmountCurrency");
                        });

                    b.HasKey("Id");

                    b.HasIndex("BillReminderId");

                    b.ToTable("BillPayments", (string)null);
                });

            // The recurrence is spread over Frequency, Interval, DayOfMonth and DayOfWeek, and the
            // two day fields are nullable so a rule can leave one NULL. NextDueDate is required
            // and indexed, which serves range scans for reminders due by a given date.
            modelBuilder.Entity("RenlaRa.Domain.Billing.BillReminder", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<bool>("AmountVaries")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<int?>("DayOfMonth")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("DayOfWeek")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Frequency")
                        .HasColumnType("INTEGER");

                    // Interval has no database default here, unlike RecurringInvoice where
                    // Interval defaults to 1. The column is NOT NULL, so each insert must supply
                    // it.
                    b.Property<int>("Interval")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsActive")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsAutoPay")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsBusiness")
                        .HasColumnType("INTEGER");

                    b.Property<DateOnly?>("LastPaidDate")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("NextDueDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("Notes")
                        .HasMaxLength(4000)
                        .HasColumnType("TEXT");

                    b.Property<string>("Payee")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<string>("PaymentUrl")
                        .HasMaxLength(2000)
                        .HasColumnType("TEXT");

                    // ReminderDaysBefore is a plain int; the reminder day is not stored. For
                    // example, 3 with a due date on day 10 points at day 7, but only code can work
                    // that out.
                    b.Property<int>("ReminderDaysBefore")
                        .HasColumnType("INTEGER");

                    b.Property<Guid?>("SuggestedAccountId")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("SuggestedCategoryId")
                        .HasColumnType("TEXT");

                    b.Property<int>("Version")
                        .HasColumnType("INTEGER");

                    b.ComplexProperty(typeof(Dictionary<string, object>), "EstimatedAmount", "RenlaRa.Domain.Billing.BillReminder.EstimatedAmount#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("TEXT")
                                .HasColumnName("EstimatedAmount");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("EstimatedAmountCurrency");
                        });

                    b.HasKey("Id");

                    b.HasIndex("NextDueDate");

                    b.ToTable("BillReminders", (string)null);
                });

            // Budgets are indexed by Year only. Nothing makes a name unique within a year, so two
            // budgets may share both.
            modelBuilder.Entity("RenlaRa.Domain.Budgeting.Budget", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("CurrencyCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("TEXT");

                    b.Property<string>("Description")
                        .HasMaxLength(2000)
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsActive")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<int>("Version")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Year")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("Year");

                    b.ToTable("Budgets", (string)null);
                });

            // Per-category budget lines that store CategoryName next to CategoryId. CategoryId has
            // no relationship to Categories, so renaming a category does not update the stored
            // name.
            modelBuilder.Entity("RenlaRa.Domain.Budgeting.BudgetCategory", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<bool>("AlertOnExceed")
                        .HasColumnType("INTEGER");

                    // AlertThreshold is optional while AlertOnExceed is a required flag. The table
                    // allows a threshold with alerts off, and alerts on with no threshold.
                    b.Property<decimal?>("AlertThreshold")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");

                    b.Property<bool>("AllowRollover")
                        .HasColumnType("INTEGER");

                    b.Property<decimal>("Amount")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");

                    b.Property<Guid>("BudgetId")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("CategoryId")
                        .HasColumnType("TEXT");

                    b.Property<string>("CategoryName")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("CurrencyCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    // RolloverAmount is required even when AllowRollover is 0, and the database
                    // does not zero it.
                    b.Property<decimal>("RolloverAmount")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");

                    // The property is registered under the name _monthlyAmounts but stored in
                    // column MonthlyAmountsJson. Queries through the model use the first name and
                    // raw SQL uses the second.
                    b.Property<string>("_monthlyAmounts")
                        .HasColumnType("TEXT")
                        .HasColumnName("MonthlyAmountsJson");

                    b.HasKey("Id");

                    // Not unique, so a budget may hold two lines for the same category as far as
                    // the database is concerned. BudgetId leads, so the index also serves loading
                    // one budget's lines.
                    b.HasIndex("BudgetId", "CategoryId");

                    b.ToTable("BudgetCategories", (string)null);
                });

            // Categories form a tree through the nullable ParentId, but no self-referencing
            // relationship is declared. The database does not stop a ParentId that names a missing
            // or deleted category.
            modelBuilder.Entity("RenlaRa.Domain.Categorization.Category", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<string>("Color")
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    // Defaults to 100 in the database and declares precision 5 with scale 2, which
                    // leaves three digits before the point. 100.00 fits those facets and 1000.00
                    // would not, though SQLite would still store it as TEXT.
                    b.Property<decimal>("DeductiblePercent")
                        .ValueGeneratedOnAdd()
                        .HasPrecision(5, 2)
                        .HasColumnType("TEXT")
                        .HasDefaultValue(100m);

                    b.Property<int>("DisplayOrder")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Icon")
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsHidden")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsSystem")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("ParentId")
                        .HasColumnType("TEXT");

                    // TaxCategoryId has no relationship either. CategoryScheduleCMapping further
                    // down links categories on its own, through a separate table.
                    b.Property<Guid?>("TaxCategoryId")
                        .HasColumnType("TEXT");

                    b.Property<int>("Type")
                        .HasColumnType("INTEGER");

                    b.Property<int>("UsageType")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Version")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("ParentId");

                    // The index on (Name, ParentId) is not unique, so two categories with the same
                    // name under the same parent are allowed. Name leads, so this index serves
                    // lookups by name, and the ParentId index above serves listing a parent's
                    // children.
                    b.HasIndex("Name", "ParentId");

                    b.ToTable("Categories", (string)null);
                });

            // Rules are indexed by Priority so they can be read in priority order. Equal
            // priorities are allowed, so ties fall to whatever else a query sorts on.
            modelBuilder.Entity("RenlaRa.Domain.Categorization.CategoryRule", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    // Unbounded text that holds account ids outside any foreign key. Deleting an
                    // account does not update it.
                    b.Property<string>("ApplicableAccountIdsJson")
                        .HasColumnType("TEXT");

                    b.Property<int>("AppliedCount")
                        .HasColumnType("INTEGER");

                    b.Property<Guid?>("CategoryId")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<int?>("DefaultBusinessType")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Description")
                        .HasMaxLength(1000)
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsAutoGenerated")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsEnabled")
                        .HasColumnType("INTEGER");

                    // A nullable bool has three stored states: NULL, 0 and 1.
                    b.Property<bool?>("IsExpense")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime?>("LastAppliedAt")
                        .HasColumnType("TEXT");

                    // MinAmount and MaxAmount are both optional, and the model does not require
                    // the minimum to be at most the maximum. A rule with 50.00 and 20.00 is stored
                    // as given.
                    b.Property<decimal?>("MaxAmount")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("MinAmount")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<int>("PatternMatchType")
                        .HasColumnType("INTEGER");

                    b.Property<string>("PayeePattern")
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<int>("Priority")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("RequiresManualReview")
                        .HasColumnType("INTEGER");

                    b.Property<int>("RuleType")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Version")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("CategoryId");

                    b.HasIndex("Priority");

                    b.ToTable("CategoryRules", (string)null);
                });

            // Payee records with a concurrency-token Version and several database defaults:
            // IsAutoGenerated and IsHidden false, UsageCount 0. The defaults apply when an insert
            // leaves those columns out.
            modelBuilder.Entity("RenlaRa.Domain.Categorization.PayeeMaster", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT")
                        .HasColumnName("Id");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<int>("DefaultBusinessType")
                        .HasColumnType("INTEGER");

                    b.Property<Guid?>("DefaultCategoryId")
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsAutoGenerated")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(false);

                    b.Property<bool>("IsHidden")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(false);

                    // LastUsedAt is nullable, so a payee that was never used holds NULL rather
                    // than a placeholder time.
                    b.Property<DateTime?>("LastUsedAt")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<string>("NormalizedName")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<int>("UsageCount")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(0);

                    // IsConcurrencyToken adds Version to the conditions EF Core checks on update
                    // and delete. A row changed by another writer since it was read is reported as
                    // a concurrency conflict instead of being overwritten.
                    b.Property<int>("Version")
                        .IsConcurrencyToken()
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    // NormalizedName is indexed but not unique, so two payees may share the same
                    // normalized name.
                    b.HasIndex("NormalizedName");

                    // A descending index on UsageCount. Reads ordered by UsageCount from highest
                    // to lowest, such as taking the ten most used payees, can follow it in order.
                    b.HasIndex("UsageCount")
                        .IsDescending();

                    b.ToTable("PayeeMasters", (string)null);
                });

            // Each pattern belongs to one PayeeMaster through a cascade declared later, so
            // deleting a payee master deletes its patterns.
            modelBuilder.Entity("RenlaRa.Domain.Categorization.PayeePattern", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT")
                        .HasColumnName("Id");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsAutoGenerated")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(false);

                    b.Property<int>("MatchCount")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(0);

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    // NormalizedPattern allows 500 characters while OriginalPattern allows 1000.
                    // Only the normalized form is indexed.
                    b.Property<string>("NormalizedPattern")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<string>("OriginalPattern")
                        .IsRequired()
                        .HasMaxLength(1000)
                        .HasColumnType("TEXT");

                    b.Property<Guid>("PayeeMasterId")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("NormalizedPattern");

                    b.HasIndex("PayeeMasterId");

                    // Three indexes cover this table: NormalizedPattern alone, PayeeMasterId
                    // alone, and the pair with NormalizedPattern first. The pair is not unique, so
                    // the same normalized pattern can be attached twice to one payee master.
                    b.HasIndex("NormalizedPattern", "PayeeMasterId");

                    b.ToTable("PayeePatterns", (string)null);
                });

            // Tags are linked to transactions through the TransactionTag join table at the end of
            // this pass, and that table declares no relationship back to Tags.
            modelBuilder.Entity("RenlaRa.Domain.Categorization.Tag", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT")
                        .HasColumnName("Id");

                    b.Property<string>("Color")
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Icon")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsHidden")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(false);

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<int>("Version")
                        .IsConcurrencyToken()
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    // Tag names are unique. Under SQLite's default binary collation, 'Travel' and
                    // 'travel' are distinct values and can both be stored.
                    b.HasIndex("Name")
                        .IsUnique();

                    b.ToTable("Tags", (string)null);
                });

            // Messages are ordered within a session by OrderIndex. The (SessionId, OrderIndex)
            // index serves reading one session in order, but it is not unique, so two messages can
            // share an index.
            modelBuilder.Entity("RenlaRa.Domain.Chat.ChatMessage", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    // Content is required and has no length cap, so message text of any size is
                    // stored.
                    b.Property<string>("Content")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<int>("OrderIndex")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Role")
                        .HasColumnType("INTEGER");

                    b.Property<Guid>("SessionId")
                        .HasColumnType("TEXT");

                    b.Property<int?>("TokenCount")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("SessionId", "OrderIndex");

                    b.ToTable("ChatMessages", (string)null);
                });

            // LastMessageAt is a required, indexed DateTime, which serves listing sessions by
            // recency. It is a stored value; the database does not maintain it from ChatMessages.
            modelBuilder.Entity("RenlaRa.Domain.Chat.ChatSession", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsArchived")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("LastMessageAt")
                        .HasColumnType("TEXT");

                    b.Property<int>("Mode")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<int>("Provider")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Title")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<int>("Version")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("LastMessageAt");

                    b.ToTable("ChatSessions", (string)null);
                });

            // Customers carry two owned addresses, added in the second pass and stored in this
            // table under Billing and Shipping column prefixes. Version is a concurrency token,
            // and IsActive and ShippingAddressSameAsBilling default to true in the database.
            modelBuilder.Entity("RenlaRa.Domain.Customers.Customer", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT")
                        .HasColumnName("Id");

                    b.Property<string>("AccountNumber")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<string>("ContactName")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    // CustomPaymentTermsDays is nullable beside the required DefaultPaymentTerms
                    // integer, so a row can hold a terms code with or without a day count.
                    b.Property<int?>("CustomPaymentTermsDays")
                        .HasColumnType("INTEGER");

                    b.Property<int>("DefaultPaymentTerms")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Email")
                        .HasMaxLength(255)
                        .HasColumnType("TEXT");

                    // A database default of true on a bool. An INSERT that leaves this column out
                    // stores 1.
                    b.Property<bool>("IsActive")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(true);

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("Notes")
                        .HasMaxLength(4000)
                        .HasColumnType("TEXT");

                    b.Property<string>("Phone")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<bool>("ShippingAddressSameAsBilling")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(true);

                    b.Property<string>("TaxId")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<int>("Version")
                        .IsConcurrencyToken()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Website")
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    // Email is indexed but not unique, so two customers may share an address.
                    b.HasIndex("Email");

                    b.HasIndex("IsActive");

                    b.HasIndex("Name");

                    // The index on (IsActive, Name) serves lists of active customers ordered or
                    // filtered by name. Its leading column also covers IsActive alone, and the
                    // single-column indexes on IsActive and Name sit beside it.
                    b.HasIndex("IsActive", "Name");

                    b.ToTable("Customers", (string)null);
                });

            // The primary key is the Sha256 string itself rather than a Guid. Storing content
            // under a hash that is already present fails with a key violation, and a row is found
            // directly by its hash.
            modelBuilder.Entity("RenlaRa.Domain.Files.FileContent", b =>
                {
                    b.Property<string>("Sha256")
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    // Content is a required BLOB that keeps the bytes in the row. SizeBytes and
                    // MimeType are stored beside it, not derived from it.
                    b.Property<byte[]>("Content")
                        .IsRequired()
                        .HasColumnType("BLOB");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("MimeType")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("TEXT");

                    b.Property<long>("SizeBytes")
                        .HasColumnType("INTEGER");

                    b.HasKey("Sha256");

                    b.ToTable("FileContents", (string)null);
                });

            // Templates are found by BankFingerprint through a non-unique index, so several
            // templates, for example with different TemplateVersion values, can share one
            // fingerprint. ParentTemplateId has no relationship and is only a loose Guid.
            modelBuilder.Entity("RenlaRa.Domain.Import.BankStatementTemplate", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    // ApprovalCount, SuccessfulUsageCount and UsageCount are required ints with no
                    // defaults and no rule between them.
                    b.Property<int>("ApprovalCount")
                        .HasColumnType("INTEGER");

                    b.Property<string>("BankFingerprint")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("BankName")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("CreatedByUserId")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    // FieldMappingsJson and TransactionTableConfigJson are plain TEXT with no
                    // limit, stored without any parsing.
                    b.Property<string>("FieldMappingsJson")
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsPublished")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Notes")
                        .HasMaxLength(4000)
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("ParentTemplateId")
                        .HasColumnType("TEXT");

                    b.Property<int>("Status")
                        .HasColumnType("INTEGER");

                    b.Property<int>("SuccessfulUsageCount")
                        .HasColumnType("INTEGER");

                    b.Property<string>("TemplateVersion")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<string>("TransactionTableConfigJson")
                        .HasColumnType("TEXT");

                    b.Property<int>("UsageCount")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Version")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("BankFingerprint");

                    b.ToTable("BankStatementTemplates", (string)null);
                });

            // Records a decision about a duplicate, per account and fingerprint. Resolution is a
            // required string of at most 20 characters rather than an integer, and it has an index
            // of its own.
            modelBuilder.Entity("RenlaRa.Domain.Import.DuplicateResolution", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT")
                        .HasColumnName("Id");

                    b.Property<Guid>("AccountId")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("AmountPattern")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");

                    // AppliedCount starts at 0 by database default and has its own index, which
                    // serves ordering resolutions by how often they were applied.
                    b.Property<int>("AppliedCount")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(0);

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Fingerprint")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("LastAppliedAt")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("NormalizedPayee")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<string>("Note")
                        .HasMaxLength(1000)
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("OriginalTransactionId")
                        .HasColumnType("TEXT");

                    b.Property<string>("Resolution")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    b.Property<int>("Version")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("AccountId");

                    b.HasIndex("AppliedCount");

                    b.HasIndex("Resolution");

                    // The same Fingerprint can appear under two accounts, but a second row for the
                    // same account and fingerprint is rejected. A new decision for an existing
                    // pair therefore has to update that row rather than insert another.
                    b.HasIndex("AccountId", "Fingerprint")
                        .IsUnique();

                    b.ToTable("DuplicateResolutions", (string)null);
                });

            // Unlike BankConnection, UserId is required here and InstitutionName is optional. Both
            // connection types cascade to their own linked-account tables in the second pass.
            modelBuilder.Entity("RenlaRa.Domain.Investments.BrokerConnection", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("InstitutionName")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("LastAttemptedSync")
                        .HasColumnType("TEXT");

                    b.Property<string>("LastError")
                        .HasMaxLength(2000)
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("LastSuccessfulSync")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<int>("Provider")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Status")
                        .HasColumnType("INTEGER");

                    b.Property<string>("UserId")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("UserSecretEncrypted")
                        .IsRequired()
                        .HasMaxLength(2000)
                        .HasColumnType("TEXT");

                    b.Property<int>("Version")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.ToTable("BrokerConnections", (string)null);
                });

            // At most one holding per (AccountId, SecurityId) pair, through the unique index
            // below. SecurityId has a restricting relationship, WalletConnectionId a set-null one,
            // and four Money values are owned in this table. AccountId has no relationship.
            modelBuilder.Entity("RenlaRa.Domain.Investments.Holding", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT")
                        .HasColumnName("Id");

                    b.Property<Guid>("AccountId")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("DateAsOf")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("FirstPurchaseDate")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("InstitutionPrice")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("LastActivityDate")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("PlaidAccountId")
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<Guid>("SecurityId")
                        .HasColumnType("TEXT");

                    // Shares use scale 8, so a fraction such as 0.00012345 keeps all its digits,
                    // while the Money columns of this table declare scale 2.
                    b.Property<decimal>("Shares")
                        .HasPrecision(18, 8)
                        .HasColumnType("TEXT");

                    b.Property<int>("Version")
                        .IsConcurrencyToken()
                        .HasColumnType("INTEGER");

                    // VestedQuantity is optional, also at scale 8, next to the required Shares.
                    b.Property<decimal?>("VestedQuantity")
                        .HasPrecision(18, 8)
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("WalletConnectionId")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("AccountId");

                    b.HasIndex("PlaidAccountId");

                    b.HasIndex("SecurityId");

                    b.HasIndex("WalletConnectionId");

                    // A second holding of the same security in the same account is rejected, so a
                    // later position in that security has to update this row. The non-unique
                    // (AccountId, Shares) index beside it serves reads by account filtered or
                    // ordered on share count.
                    b.HasIndex("AccountId", "SecurityId")
                        .IsUnique();

                    b.HasIndex("AccountId", "Shares");

                    b.ToTable("Holdings", (string)null);
                });

            // Amount is a required Money complex value stored in this table. Fees is an optional
            // owned Money added later, and SecurityId is an optional link to Security with
            // Restrict: a transaction may have no security, but a security it names cannot be
            // deleted.
            modelBuilder.Entity("RenlaRa.Domain.Investments.InvestmentTransaction", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("AccountId")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("Date")
                        .HasColumnType("TEXT");

                    b.Property<string>("ImportId")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<string>("Notes")
                        .HasMaxLength(4000)
                        .HasColumnType("TEXT");

                    b.Property<string>("PlaidAccountId")
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    // Price and Quantity use scale 8, finer than the Amount columns at scale 2.
                    // The model keeps no rule that Quantity times Price equals Amount.
                    b.Property<decimal>("Price")
                        .HasPrecision(18, 8)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("Quantity")
                        .HasPrecision(18, 8)
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("SecurityId")
                        .HasColumnType("TEXT");

                    b.Property<int>("Type")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Version")
                        .HasColumnType("INTEGER");

                    b.ComplexProperty(typeof(Dictionary<string, object>), "Amount", "RenlaRa.Domain.Investments.InvestmentTransaction.Amount#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("TEXT")
                                .HasColumnName("Amount");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("AmountCurrency");
                        });

                    b.HasKey("Id");

                    b.HasIndex("SecurityId");

                    // The index on (AccountId, Date) serves one account's transactions over a date
                    // range. AccountId has no relationship, so it carries no foreign key.
                    b.HasIndex("AccountId", "Date");

                    b.ToTable("InvestmentTransactions", (string)null);
                });

            // Parallel to LinkedBankAccount: unique per (ConnectionId, ExternalAccountId) and
            // cascaded from BrokerConnection.
            modelBuilder.Entity("RenlaRa.Domain.Investments.LinkedBrokerAccount", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<string>("AccountType")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("CashBalance")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");

                    b.Property<Guid>("ConnectionId")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("CurrencyCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("TEXT");

                    b.Property<string>("ExternalAccountId")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("InternalAccountId")
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsEnabled")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime?>("LastSyncDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("Mask")
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("TotalValue")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("ConnectionId", "ExternalAccountId")
                        .IsUnique();

                    b.ToTable("LinkedBrokerAccounts", (string)null);
                });

            // Price rows per security and date. The prices themselves are four owned Money values
            // added in the second pass, stored in this same table at scale 8.
            modelBuilder.Entity("RenlaRa.Domain.Investments.PriceHistory", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT")
                        .HasColumnName("Id");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("PriceDate")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("SecurityId")
                        .HasColumnType("TEXT");

                    b.Property<string>("Source")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    // Volume is a nullable long, so a stored NULL is different from a stored 0.
                    b.Property<long?>("Volume")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("PriceDate");

                    b.HasIndex("SecurityId");

                    // The index on (SecurityId, PriceDate) is not unique, so two rows for the same
                    // security and date are both accepted. It serves range reads of one security's
                    // prices.
                    b.HasIndex("SecurityId", "PriceDate");

                    b.ToTable("PriceHistory", (string)null);
                });

            // Securities are found by Symbol through a non-unique index, so two securities may
            // share a symbol. Cusip, Isin and Sedol are optional and not indexed.
            modelBuilder.Entity("RenlaRa.Domain.Investments.Security", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Cusip")
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    // DecimalPlaces is stored for each security, but the price columns declare
                    // scale 8 whatever its value.
                    b.Property<int>("DecimalPlaces")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Exchange")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsActive")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsPrivateFund")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Isin")
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("LastPriceDate")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<string>("Notes")
                        .HasMaxLength(4000)
                        .HasColumnType("TEXT");

                    b.Property<string>("PlaidSecurityId")
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<string>("Sedol")
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    b.Property<string>("Symbol")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<int>("Type")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Version")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("Symbol");

                    b.ToTable("Securities", (string)null);
                });

            // Each wallet is unique by (Address, Chain), so one address can be registered once per
            // chain. AccountId cascades from Account in the second pass.
            modelBuilder.Entity("RenlaRa.Domain.Investments.WalletConnection", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("AccountId")
                        .HasColumnType("TEXT");

                    b.Property<string>("Address")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<int>("Chain")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsEnabled")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Label")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("LastError")
                        .HasMaxLength(2000)
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("LastSyncAttempt")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("LastSyncDate")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<int>("Version")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("AccountId");

                    // Address leads the unique index, so it also serves lookups by address alone.
                    // SQLite compares the text in binary collation, so an address written in
                    // different letter case counts as a distinct value.
                    b.HasIndex("Address", "Chain")
                        .IsUnique();

                    b.ToTable("WalletConnections", (string)null);
                });

            // Invoices belong to a Customer through a restricting relationship, so a customer with
            // invoices cannot be deleted. Line items, payments and activities cascade from the
            // invoice, and AmountPaid is a stored Money value, not a sum the database computes
            // from the payments.
            modelBuilder.Entity("RenlaRa.Domain.Invoicing.Invoice", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<bool>("ApplyTax")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("CustomerId")
                        .HasColumnType("TEXT");

                    b.Property<string>("CustomerReference")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    // DueDate and IssueDate are DateTime here, while RecurringInvoice and
                    // ScheduledInvoiceSend use DateOnly for their dates, so values passed between
                    // them change type.
                    b.Property<DateTime>("DueDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("InvoiceNumber")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("IssueDate")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Notes")
                        .HasMaxLength(4000)
                        .HasColumnType("TEXT");

                    // PaidDate, SentDate and VoidedDate are nullable. Status is a separate
                    // integer, and the table does not tie it to them.
                    b.Property<DateTime?>("PaidDate")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("SentDate")
                        .HasColumnType("TEXT");

                    b.Property<int>("Status")
                        .HasColumnType("INTEGER");

                    // Declares precision 9 and scale 4, so a rate such as 8.8750 keeps four
                    // decimals. RecurringInvoice.TaxRate declares scale 2, so the two tables do
                    // not declare the same scale for a rate.
                    b.Property<decimal?>("TaxRate")
                        .HasPrecision(9, 4)
                        .HasColumnType("TEXT");

                    b.Property<string>("Terms")
                        .HasMaxLength(4000)
                        .HasColumnType("TEXT");

                    b.Property<int>("Version")
                        .HasColumnType("INTEGER");

                    b.Property<string>("VoidReason")
                        .HasMaxLength(1000)
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("VoidedDate")
                        .HasColumnType("TEXT");

                    b.ComplexProperty(typeof(Dictionary<string, object>), "AmountPaid", "RenlaRa.Domain.Invoicing.Invoice.AmountPaid#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("TEXT")
                                .HasColumnName("AmountPaid");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("AmountPaidCurrency");
                        });

                    b.HasKey("Id");

                    b.HasIndex("CustomerId");

                    // InvoiceNumber is unique across all invoices, not per customer. A number such
                    // as INV-1001 can exist only once in the table, and reusing it fails on
                    // insert.
                    b.HasIndex("InvoiceNumber")
                        .IsUnique();

                    b.HasIndex("Status");

                    b.ToTable("Invoices", (string)null);
                });

            // A log of activities per invoice. The (InvoiceId, OccurredAt) index serves reading
            // one invoice's history in time order, and because Invoice has no navigation to
            // activities, they are reached only by query.
            modelBuilder.Entity("RenlaRa.Domain.Invoicing.InvoiceActivity", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<int>("ActivityType")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(1000)
                        .HasColumnType("TEXT");

                    b.Property<string>("Details")
                        .HasMaxLength(4000)
                        .HasColumnType("TEXT");

                    b.Property<Guid>("InvoiceId")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("OccurredAt")
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("InvoiceId", "OccurredAt");

                    b.ToTable("InvoiceActivities", (string)null);
                });

            // Rate is a Money complex value stored in Rate and RateCurrency, while Quantity is a
            // plain decimal at scale 4, such as 1.5000. No line total column exists in this table.
            modelBuilder.Entity("RenlaRa.Domain.Invoicing.InvoiceLineItem", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("CategoryId")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(1000)
                        .HasColumnType("TEXT");

                    b.Property<string>("Details")
                        .HasMaxLength(4000)
                        .HasColumnType("TEXT");

                    // InstallmentNumber and InstallmentRunId are optional, and InstallmentRunId is
                    // indexed. That serves finding every line of one installment run across
                    // invoices.
                    b.Property<int?>("InstallmentNumber")
                        .HasColumnType("INTEGER");

                    b.Property<Guid?>("InstallmentRunId")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("InvoiceId")
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsTaxable")
                        .HasColumnType("INTEGER");

                    // LineNumber is required but not unique within an invoice.
                    b.Property<int>("LineNumber")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("Quantity")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("ServiceId")
                        .HasColumnType("TEXT");

                    b.Property<string>("UnitLabel")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.ComplexProperty(typeof(Dictionary<string, object>), "Rate", "RenlaRa.Domain.Invoicing.InvoiceLineItem.Rate#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("TEXT")
                                .HasColumnName("Rate");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("RateCurrency");
                        });

                    b.HasKey("Id");

                    b.HasIndex("InstallmentRunId");

                    b.HasIndex("InvoiceId");

                    b.ToTable("InvoiceLineItems", (string)null);
                });

            // A payment may point at a transaction and at a split through LinkedTransactionId and
            // LinkedSplitId. Both are indexed but neither has a relationship, so deleting the
            // transaction or split leaves these Guids in place.
            modelBuilder.Entity("RenlaRa.Domain.Invoicing.InvoicePayment", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("InvoiceId")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("LinkedSplitId")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("LinkedTransactionId")
                        .HasColumnType("TEXT");

                    b.Property<int>("Method")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Notes")
                        .HasMaxLength(2000)
                        .HasColumnType("TEXT");

                    // PaymentDate and RecordedAt are separate required times on the same row.
                    b.Property<DateTime>("PaymentDate")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("RecordedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("ReferenceNumber")
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.ComplexProperty(typeof(Dictionary<string, object>), "Amount", "RenlaRa.Domain.Invoicing.InvoicePayment.Amount#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("TEXT")
                                .HasColumnName("Amount");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("AmountCurrency");
                        });

                    b.HasKey("Id");

                    b.HasIndex("InvoiceId");

                    b.HasIndex("LinkedSplitId");

                    b.HasIndex("LinkedTransactionId");

                    b.ToTable("InvoicePayments", (string)null);
                });

            // A template for repeated invoices with many database defaults: Interval 1,
            // PaymentTermsDays 30, ApplyTax false, and GeneratedCount, DaysBeforeDue, SendMode,
            // SendOffsetDays and Status 0. An insert that omits these columns gets those values.
            modelBuilder.Entity("RenlaRa.Domain.Invoicing.RecurringInvoice", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT")
                        .HasColumnName("Id");

                    b.Property<bool>("ApplyTax")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(false);

                    b.Property<string>("BccEmail")
                        .HasMaxLength(1000)
                        .HasColumnType("TEXT");

                    b.Property<string>("CcEmail")
                        .HasMaxLength(1000)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("CustomerId")
                        .HasColumnType("TEXT");

                    b.Property<int?>("DayOfMonth")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("DayOfWeek")
                        .HasColumnType("INTEGER");

                    b.Property<int>("DaysBeforeDue")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(0);

                    // EndAfterOccurrences and EndDate are both optional limits, and GeneratedCount
                    // starts at 0 by default. The database does not compare them or stop anything
                    // itself.
                    b.Property<int?>("EndAfterOccurrences")
                        .HasColumnType("INTEGER");

                    b.Property<DateOnly?>("EndDate")
                        .HasColumnType("TEXT");

                    b.Property<int>("Frequency")
                        .HasColumnType("INTEGER");

                    b.Property<int>("GeneratedCount")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(0);

                    b.Property<int>("Interval")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(1);

                    b.Property<DateOnly?>("LastGeneratedDate")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("NextGenerationDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("Notes")
                        .HasMaxLength(2000)
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("PausedDate")
                        .HasColumnType("TEXT");

                    // The default of 30 applies only when an INSERT leaves the column out. A row
                    // inserted with 0 keeps 0.
                    b.Property<int>("PaymentTermsDays")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(30);

                    b.Property<int>("SendMode")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(0);

                    b.Property<int>("SendOffsetDays")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(0);

                    b.Property<DateOnly>("StartDate")
                        .HasColumnType("TEXT");

                    b.Property<int>("Status")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(0);

                    b.Property<decimal?>("TaxRate")
                        .HasPrecision(5, 2)
                        .HasColumnType("TEXT");

                    b.Property<string>("Terms")
                        .HasMaxLength(2000)
                        .HasColumnType("TEXT");

                    b.Property<int>("Version")
                        .IsConcurrencyToken()
                        .HasColumnType("INTEGER");

                    b.Property<int?>("WeekOrdinal")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("CustomerId");

                    b.HasIndex("NextGenerationDate");

                    b.HasIndex("Status");

                    // The index on (Status, NextGenerationDate) serves scans with equality on
                    // Status and a range on the date, such as status 0 and due on or before a
                    // given day. The single-column indexes on each column sit beside it.
                    b.HasIndex("Status", "NextGenerationDate");

                    b.ToTable("RecurringInvoices", (string)null);
                });

            // Template lines. Unlike InvoiceLineItem, Rate here is a plain decimal in column Rate
            // with no currency column, and Description and Details have smaller caps: 500 and 2000
            // against 1000 and 4000.
            modelBuilder.Entity("RenlaRa.Domain.Invoicing.RecurringInvoiceLineItem", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT")
                        .HasColumnName("Id");

                    b.Property<Guid?>("CategoryId")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<string>("Details")
                        .HasMaxLength(2000)
                        .HasColumnType("TEXT");

                    // All installment settings are optional. InstallmentAppendCounter is a
                    // nullable bool with three states, InstallmentCount and InstallmentTotal may
                    // be NULL, and InstallmentWarningDismissed defaults to false.
                    b.Property<bool?>("InstallmentAppendCounter")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("InstallmentCount")
                        .HasColumnType("INTEGER");

                    b.Property<Guid?>("InstallmentRunId")
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("InstallmentTotal")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");

                    b.Property<bool>("InstallmentWarningDismissed")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(false);

                    // IsTaxable defaults to true in the database, so an insert without the column
                    // makes the line taxable.
                    b.Property<bool>("IsTaxable")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(true);

                    b.Property<int>("LineNumber")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("Quantity")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("Rate")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT")
                        .HasColumnName("Rate");

                    b.Property<Guid>("RecurringInvoiceId")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("ServiceId")
                        .HasColumnType("TEXT");

                    b.Property<string>("UnitLabel")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("RecurringInvoiceId");

                    b.HasIndex("ServiceId");

                    // Indexed but not unique, so two template lines of one recurring invoice may
                    // share a line number.
                    b.HasIndex("RecurringInvoiceId", "LineNumber");

                    b.ToTable("RecurringInvoiceLineItems", (string)null);
                });

            // A queue of sends in which Status and AttemptCount default to 0. The (Status,
            // DueDate) index serves picking rows in a given status whose DueDate has arrived, and
            // no relationship ties InvoiceId or RecurringInvoiceId to their tables.
            modelBuilder.Entity("RenlaRa.Domain.Invoicing.ScheduledInvoiceSend", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT")
                        .HasColumnName("Id");

                    b.Property<int>("AttemptCount")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(0);

                    b.Property<string>("BccEmail")
                        .HasMaxLength(1000)
                        .HasColumnType("TEXT");

                    b.Property<string>("CcEmail")
                        .HasMaxLength(1000)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("DueDate")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("InvoiceId")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("LastAttemptAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("LastError")
                        .HasMaxLength(1000)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    // RecipientEmail allows 320 characters, a larger cap than the 255 used for
                    // Email on Customer and Vendor.
                    b.Property<string>("RecipientEmail")
                        .IsRequired()
                        .HasMaxLength(320)
                        .HasColumnType("TEXT");

                    b.Property<Guid>("RecurringInvoiceId")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("SentAt")
                        .HasColumnType("TEXT");

                    b.Property<int>("Status")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(0);

                    b.Property<int>("Version")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    // HasDatabaseName pins the index name instead of leaving it to convention. A
                    // migration that drops or renames this index must use exactly this name, as
                    // for the two named indexes below.
                    b.HasIndex("InvoiceId")
                        .HasDatabaseName("IX_ScheduledInvoiceSends_InvoiceId");

                    b.HasIndex("RecurringInvoiceId")
                        .HasDatabaseName("IX_ScheduledInvoiceSends_RecurringInvoiceId");

                    b.HasIndex("Status", "DueDate")
                        .HasDatabaseName("IX_ScheduledInvoiceSends_Status_DueDate");

                    b.ToTable("ScheduledInvoiceSends", (string)null);
                });

            // Maps a marketplace key to a target category, optionally per Platform. Priority
            // defaults to 100 and TimesApplied to 0, and the (Platform, MarketplaceKey) index is
            // not unique, so one key may be mapped twice on the same platform.
            modelBuilder.Entity("RenlaRa.Domain.Marketplace.FeeMapping", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT")
                        .HasColumnName("Id");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Description")
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsAutoApproved")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsSystemDefault")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime?>("LastAppliedAt")
                        .HasColumnType("TEXT");

                    b.Property<int>("LineCategory")
                        .HasColumnType("INTEGER");

                    b.Property<string>("MarketplaceKey")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<int>("MatchType")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    // Platform is nullable, and an equality test in SQL never matches NULL.
                    // Mappings with no platform are found only with an IS NULL condition.
                    b.Property<int?>("Platform")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Priority")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(100);

                    b.Property<Guid?>("TargetAccountId")
                        .HasColumnType("TEXT");

                    // TargetCategoryId is a required Guid without a relationship. The database
                    // demands a value but does not check that it names an existing category.
                    b.Property<Guid>("TargetCategoryId")
                        .HasColumnType("TEXT");

                    b.Property<int>("TimesApplied")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(0);

                    b.Property<int>("Version")
                        .IsConcurrencyToken()
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("Priority");

                    b.HasIndex("Platform", "MarketplaceKey");

                    b.ToTable("FeeMappings", (string)null);
                });

            // DefaultCurrency is a complex value of type Currency rather than Money. It is spread
            // over a Code of at most three characters, an integer DecimalPlaces and a Symbol of at
            // most five. ClearingAccountId is required and indexed but has no relationship.
            modelBuilder.Entity("RenlaRa.Domain.Marketplace.MarketplaceAccount", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT")
                        .HasColumnName("Id");

                    b.Property<string>("ApiKeyEncrypted")
                        .HasMaxLength(2000)
                        .HasColumnType("TEXT");

                    b.Property<Guid>("ClearingAccountId")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("DefaultSalesAccountId")
                        .HasColumnType("TEXT");

                    // EnableAccrualSplitting and IsMarketplaceFacilitator both default to true in
                    // the database, so an insert that omits them stores 1.
                    b.Property<bool>("EnableAccrualSplitting")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(true);

                    b.Property<bool>("IsMarketplaceFacilitator")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(true);

                    b.Property<DateTime?>("LastSyncAt")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<int>("Platform")
                        .HasColumnType("INTEGER");

                    b.Property<string>("RefreshTokenEncrypted")
                        .HasMaxLength(2000)
                        .HasColumnType("TEXT");

                    b.Property<string>("SellerId")
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<int>("Status")
                        .HasColumnType("INTEGER");

                    b.Property<string>("StoreUrl")
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<int>("SyncStatus")
                        .HasColumnType("INTEGER");

                    // TaxClearingAccountId is optional, unlike the required ClearingAccountId, and
                    // neither is a foreign key.
                    b.Property<Guid?>("TaxClearingAccountId")
                        .HasColumnType("TEXT");

                    b.Property<int>("Version")
                        .IsConcurrencyToken()
                        .HasColumnType("INTEGER");

                    b.ComplexProperty(typeof(Dictionary<string, object>), "DefaultCurrency", "RenlaRa.Domain.Marketplace.MarketplaceAccount.DefaultCurrency#Currency", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<string>("Code")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("DefaultCurrencyCode");

                            b1.Property<int>("DecimalPlaces")
                                .HasColumnType("INTEGER")
                                .HasColumnName("DefaultCurrencyDecimalPlaces");

                            b1.Property<string>("Symbol")
                                .IsRequired()
                                .HasMaxLength(5)
                                .HasColumnType("TEXT")
                                .HasColumnName("DefaultCurrencySymbol");
                        });

                    b.HasKey("Id");

                    b.HasIndex("ClearingAccountId");

                    b.HasIndex("Platform");

                    b.HasIndex("Status");

                    b.ToTable("MarketplaceAccounts", (string)null);
                });

            // One cost per SKU per platform, so the same SKU sold on two platforms holds two rows.
            // CostPerUnit is stored as Money in columns CostPerUnit and CostCurrencyCode.
            modelBuilder.Entity("RenlaRa.Domain.Marketplace.MarketplaceProductCost", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT")
                        .HasColumnName("Id");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<int>("Platform")
                        .HasColumnType("INTEGER");

                    b.Property<string>("ProductName")
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<string>("Sku")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<int>("Version")
                        .IsConcurrencyToken()
                        .HasColumnType("INTEGER");

                    b.ComplexProperty(typeof(Dictionary<string, object>), "CostPerUnit", "RenlaRa.Domain.Marketplace.MarketplaceProductCost.CostPerUnit#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("TEXT")
                                .HasColumnName("CostPerUnit");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("CostCurrencyCode");
                        });

                    b.HasKey("Id");

                    b.HasIndex("Sku", "Platform")
                        .IsUnique();

                    b.ToTable("MarketplaceProductCosts", (string)null);
                });

            // Holds five required Money complex values here plus two owned Money values added
            // later, CalculatedNet required and RoundingVariance optional, all in this one table.
            // Lines cascade from it, and MarketplaceAccountId is indexed but has no relationship.
            modelBuilder.Entity("RenlaRa.Domain.Marketplace.Settlement", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT")
                        .HasColumnName("Id");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    // DepositDate is optional and indexed. Rows with NULL are part of the index as
                    // well.
                    b.Property<DateOnly?>("DepositDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("ExternalGroupId")
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<string>("ExternalSettlementId")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<string>("ImportNotes")
                        .HasMaxLength(2000)
                        .HasColumnType("TEXT");

                    b.Property<int>("ImportSource")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("ImportedAt")
                        .HasColumnType("TEXT");

                    // IsReconciled defaults to false in the database. MatchedDepositTransactionId
                    // below has no relationship.
                    b.Property<bool>("IsReconciled")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(false);

                    b.Property<Guid>("MarketplaceAccountId")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("MatchedDepositTransactionId")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("PeriodEnd")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("PeriodStart")
                        .HasColumnType("TEXT");

                    // An optional BLOB of opaque bytes. The database does nothing with its
                    // contents.
                    b.Property<byte[]>("RawDataCompressed")
                        .HasColumnType("BLOB");

                    b.Property<int>("Status")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Version")
                        .IsConcurrencyToken()
                        .HasColumnType("INTEGER");

                    // Each total has its own amount and currency columns, so GrossSales,
                    // TotalFees, TotalRefunds, TotalTax and NetPayout can each carry a different
                    // currency code in one row. The model holds no rule that the codes match, and
                    // no arithmetic relation among the amounts.
                    b.ComplexProperty(typeof(Dictionary<string, object>), "GrossSales", "RenlaRa.Domain.Marketplace.Settlement.GrossSales#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("TEXT")
                                .HasColumnName("GrossSales");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("GrossSalesCurrency");
                        });

                    b.ComplexProperty(typeof(Dictionary<string, object>), "NetPayout", "RenlaRa.Domain.Marketplace.Settlement.NetPayout#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("TEXT")
                                .HasColumnName("NetPayout");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("NetPayoutCurrency");
                        });

                    b.ComplexProperty(typeof(Dictionary<string, object>), "TotalFees", "RenlaRa.Domain.Marketplace.Settlement.TotalFees#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("TEXT")
                                .HasColumnName("TotalFees");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("TotalFeesCurrency");
                        });

                    b.ComplexProperty(typeof(Dictionary<string, object>), "TotalRefunds", "RenlaRa.Domain.Marketplace.Settlement.TotalRefunds#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("TEXT")
                                .HasColumnName("TotalRefunds");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("TotalRefundsCurrency");
                        });

                    b.ComplexProperty(typeof(Dictionary<string, object>), "TotalTax", "RenlaRa.Domain.Marketplace.Settlement.TotalTax#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("TEXT")
                                .HasColumnName("TotalTax");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("TotalTaxCurrency");
                        });

                    b.HasKey("Id");

                    b.HasIndex("DepositDate");

                    b.HasIndex("MarketplaceAccountId");

                    b.HasIndex("PeriodStart");

                    b.HasIndex("Status");

                    // Importing the same external settlement twice for one marketplace account
                    // fails. The same external id under another account is allowed.
                    b.HasIndex("MarketplaceAccountId", "ExternalSettlementId")
                        .IsUnique();

                    // Not unique, so overlapping or identical periods for one account are all
                    // stored. It serves reading one account's settlements by period.
                    b.HasIndex("MarketplaceAccountId", "PeriodStart", "PeriodEnd");

                    b.ToTable("Settlements", (string)null);
                });

            // Each line holds a Money Amount and a mapping to an account and a category.
            // MappingConfidence is a required integer with its own index, and AppliedMappingRuleId
            // and CreatedTransactionId are loose Guids with no relationship.
            modelBuilder.Entity("RenlaRa.Domain.Marketplace.SettlementLine", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT")
                        .HasColumnName("Id");

                    b.Property<DateOnly?>("AccrualDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("AmountDescription")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("AppliedMappingRuleId")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("CreatedTransactionId")
                        .HasColumnType("TEXT");

                    // FiscalMonth and FiscalYear are nullable integers kept apart from
                    // AccrualDate. Nothing in the model derives one from the other, so they can
                    // disagree.
                    b.Property<int?>("FiscalMonth")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("FiscalYear")
                        .HasColumnType("INTEGER");

                    b.Property<int>("LineCategory")
                        .HasColumnType("INTEGER");

                    b.Property<Guid?>("MappedAccountId")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("MappedCategoryId")
                        .HasColumnType("TEXT");

                    b.Property<int>("MappingConfidence")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Marketplace")
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("NormalizedDescription")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<string>("OrderId")
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    // PostingDate is a required DateOnly and is indexed, which serves range reads
                    // over posting dates.
                    b.Property<DateOnly>("PostingDate")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("SettlementId")
                        .HasColumnType("TEXT");

                    b.Property<string>("Sku")
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<string>("TransactionType")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.ComplexProperty(typeof(Dictionary<string, object>), "Amount", "RenlaRa.Domain.Marketplace.SettlementLine.Amount#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("TEXT")
                                .HasColumnName("Amount");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("AmountCurrency");
                        });

                    b.HasKey("Id");

                    b.HasIndex("LineCategory");

                    b.HasIndex("MappingConfidence");

                    b.HasIndex("PostingDate");

                    b.HasIndex("SettlementId");

                    // The index on (SettlementId, LineCategory) serves listing or summing one
                    // settlement's lines of one category. SettlementId alone is covered by this
                    // index and also has its own.
                    b.HasIndex("SettlementId", "LineCategory");

                    b.ToTable("SettlementLines", (string)null);
                });

            // Trips belong to a Vehicle through a restricting relationship declared later, so a
            // vehicle with trips cannot be deleted. IsBusiness defaults to true and IsRoundTrip to
            // false in the database.
            modelBuilder.Entity("RenlaRa.Domain.Mileage.MileageEntry", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT")
                        .HasColumnName("Id");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("Date")
                        .HasColumnType("TEXT");

                    b.Property<string>("EndLocation")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsBusiness")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(true);

                    b.Property<bool>("IsRoundTrip")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(false);

                    // Precision 10 and scale 2 allow up to 99,999,999.99 miles, and RatePerMile at
                    // 6 and 4 allows up to 99.9999. No amount column exists, so a product such as
                    // 12.50 at 0.6700, giving 8.375, is not stored.
                    b.Property<decimal>("Miles")
                        .HasPrecision(10, 2)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Notes")
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    // Odometer readings are optional, at scale 1. The model does not check that
                    // OdometerEnd minus OdometerStart equals Miles.
                    b.Property<decimal?>("OdometerEnd")
                        .HasPrecision(12, 1)
                        .HasColumnType("TEXT");

                    b.Property<decimal?>("OdometerStart")
                        .HasPrecision(12, 1)
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("ProjectId")
                        .HasColumnType("TEXT");

                    b.Property<string>("Purpose")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<decimal>("RatePerMile")
                        .HasPrecision(6, 4)
                        .HasColumnType("TEXT");

                    b.Property<string>("StartLocation")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<Guid>("VehicleId")
                        .HasColumnType("TEXT");

                    b.Property<int>("Version")
                        .IsConcurrencyToken()
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("Date");

                    b.HasIndex("ProjectId");

                    b.HasIndex("VehicleId");

                    // Date leads this index, so it serves date-range reads narrowed by vehicle. A
                    // lookup by VehicleId alone uses the VehicleId index instead.
                    b.HasIndex("Date", "VehicleId");

                    b.ToTable("MileageEntries", (string)null);
                });

            // IsDefault is a plain flag with no unique constraint, so the database allows several
            // default vehicles at once.
            modelBuilder.Entity("RenlaRa.Domain.Mileage.Vehicle", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsActive")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsDefault")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Make")
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<string>("Model")
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("Notes")
                        .HasMaxLength(2000)
                        .HasColumnType("TEXT");

                    b.Property<int>("Version")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("Year")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.ToTable("Vehicles", (string)null);
                });

            // Several properties carry a HasColumnName equal to their own name, which changes
            // nothing. The exception is SourcesJson, stored in column Sources, and
            // ConsensusValue's currency column is named CurrencyCode rather than after the
            // property.
            modelBuilder.Entity("RenlaRa.Domain.RealEstate.PropertyValuation", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT")
                        .HasColumnName("Id");

                    b.Property<Guid>("AccountId")
                        .HasColumnType("TEXT")
                        .HasColumnName("AccountId");

                    b.Property<int>("Confidence")
                        .HasColumnType("INTEGER")
                        .HasColumnName("Confidence");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<int>("Method")
                        .HasColumnType("INTEGER")
                        .HasColumnName("Method");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Notes")
                        .HasMaxLength(1000)
                        .HasColumnType("TEXT")
                        .HasColumnName("Notes");

                    b.Property<string>("SourcesJson")
                        .HasColumnType("TEXT")
                        .HasColumnName("Sources");

                    b.Property<DateOnly>("ValuationDate")
                        .HasColumnType("TEXT")
                        .HasColumnName("ValuationDate");

                    b.Property<int>("Version")
                        .IsConcurrencyToken()
                        .HasColumnType("INTEGER");

                    b.ComplexProperty(typeof(Dictionary<string, object>), "ConsensusValue", "RenlaRa.Domain.RealEstate.PropertyValuation.ConsensusValue#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("TEXT")
                                .HasColumnName("ConsensusValue");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("CurrencyCode");
                        });

                    b.HasKey("Id");

                    b.HasIndex("AccountId");

                    // Not unique, so two valuations of one account on the same date are both
                    // stored. AccountId has no relationship.
                    b.HasIndex("AccountId", "ValuationDate");

                    b.ToTable("PropertyValuations", (string)null);
                });

            // Keeps balances as two Money values and the reconciled transaction ids in one
            // required text column, ReconciledTransactionIdsJson. The database holds no link from
            // that text to Transactions.
            modelBuilder.Entity("RenlaRa.Domain.Reconciliation.Reconciliation", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("AccountId")
                        .HasColumnType("TEXT");

                    // AdjustmentCount and TransactionCount are stored counts. The database does
                    // not derive them from the id list.
                    b.Property<int>("AdjustmentCount")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime?>("CompletedAt")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Notes")
                        .HasMaxLength(4000)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("StartedAt")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("StatementDate")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("StatementId")
                        .HasColumnType("TEXT");

                    b.Property<int>("Status")
                        .HasColumnType("INTEGER");

                    b.Property<int>("TransactionCount")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Version")
                        .HasColumnType("INTEGER");

                    // The column is NOT NULL, so even a reconciliation with no reconciled
                    // transactions needs some non-NULL text here.
                    b.Property<string>("_reconciledTransactionIds")
                        .IsRequired()
                        .HasColumnType("TEXT")
                        .HasColumnName("ReconciledTransactionIdsJson");

                    b.ComplexProperty(typeof(Dictionary<string, object>), "OpeningBalance", "RenlaRa.Domain.Reconciliation.Reconciliation.OpeningBalance#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("TEXT")
                                .HasColumnName("OpeningBalance");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("OpeningBalanceCurrency");
                        });

                    b.ComplexProperty(typeof(Dictionary<string, object>), "StatementBalance", "RenlaRa.Domain.Reconciliation.Reconciliation.StatementBalance#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("TEXT")
                                .HasColumnName("StatementBalance");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("StatementBalanceCurrency");
                        });

                    b.HasKey("Id");

                    // Not unique, so more than one reconciliation per account and statement date
                    // is allowed.
                    b.HasIndex("AccountId", "StatementDate");

                    b.ToTable("Reconciliations", (string)null);
                });

            // The recurrence fields match those on RecurringInvoice, but here none of them has a
            // database default. AccountId and CategoryId are loose Guids, and AccountId and
            // NextDueDate are indexed.
            modelBuilder.Entity("RenlaRa.Domain.Scheduling.ScheduledTransaction", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("AccountId")
                        .HasColumnType("TEXT");

                    b.Property<bool>("AutoPost")
                        .HasColumnType("INTEGER");

                    b.Property<Guid?>("CategoryId")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<int?>("DayOfMonth")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("DayOfWeek")
                        .HasColumnType("INTEGER");

                    b.Property<int>("DaysInAdvance")
                        .HasColumnType("INTEGER");

                    // EndAfterOccurrences and EndDate are both nullable, so a schedule can have
                    // either limit, both or neither. The table does not say which one wins when
                    // both are set.
                    b.Property<int?>("EndAfterOccurrences")
                        .HasColumnType("INTEGER");

                    b.Property<DateOnly?>("EndDate")
                        .HasColumnType("TEXT");

                    b.Property<int>("Frequency")
                        .HasColumnType("INTEGER");

                    b.Property<int>("GeneratedCount")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Interval")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsActive")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsBusiness")
                        .HasColumnType("INTEGER");

                    b.Property<DateOnly?>("LastGeneratedDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("Memo")
                        .HasMaxLength(2000)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("NextDueDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("Payee")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("StartDate")
                        .HasColumnType("TEXT");

                    b.Property<int>("Version")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("WeekOrdinal")
                        .HasColumnType("INTEGER");

                    b.ComplexProperty(typeof(Dictionary<string, object>), "Amount", "RenlaRa.Domain.Scheduling.ScheduledTransaction.Amount#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("TEXT")
                                .HasColumnName("Amount");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("AmountCurrency");
                        });

                    b.HasKey("Id");

                    b.HasIndex("AccountId");

                    b.HasIndex("NextDueDate");

                    b.ToTable("ScheduledTransactions", (string)null);
                });

            // DefaultRate is a Money complex value. UsageCount and SortOrder are plain integers
            // with no defaults, and Name has a non-unique index.
            modelBuilder.Entity("RenlaRa.Domain.Services.Service", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<string>("Code")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("DefaultCategoryId")
                        .HasColumnType("TEXT");

                    b.Property<string>("Description")
                        .HasMaxLength(2000)
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsActive")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsTaxable")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<int>("RateType")
                        .HasColumnType("INTEGER");

                    b.Property<int>("SortOrder")
                        .HasColumnType("INTEGER");

                    b.Property<string>("UnitLabel")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<int>("UsageCount")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Version")
                        .HasColumnType("INTEGER");

                    b.ComplexProperty(typeof(Dictionary<string, object>), "DefaultRate", "RenlaRa.Domain.Services.Service.DefaultRate#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("TEXT")
                                .HasColumnName("DefaultRate");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("DefaultRateCurrency");
                        });

                    b.HasKey("Id");

                    b.HasIndex("Name");

                    b.ToTable("Services", (string)null);
                });

            // Salt is a required BLOB declared at most 64 bytes, with three integer work
            // parameters and a required Verifier string beside it. The model sets no range on the
            // parameters.
            modelBuilder.Entity("RenlaRa.Domain.Settings.InstanceSecretMeta", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT")
                        .HasColumnName("Id");

                    b.Property<int>("Argon2Iterations")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Argon2MemoryKb")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Argon2Parallelism")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<byte[]>("Salt")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("BLOB");

                    b.Property<string>("Verifier")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<int>("Version")
                        .IsConcurrencyToken()
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.ToTable("InstanceSecretMeta", (string)null);
                });

            // The same key may exist under two categories, but only once within each, through the
            // unique index below. Value is required, so a setting cannot be stored as NULL.
            modelBuilder.Entity("RenlaRa.Domain.Settings.InstanceSetting", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT")
                        .HasColumnName("Id");

                    b.Property<string>("Category")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    // IsEncrypted is a stored flag. Value uses the same TEXT column, capped at
                    // 4000, in either case.
                    b.Property<bool>("IsEncrypted")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Key")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Value")
                        .IsRequired()
                        .HasMaxLength(4000)
                        .HasColumnType("TEXT");

                    b.Property<string>("ValueType")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<int>("Version")
                        .IsConcurrencyToken()
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("Category", "Key")
                        .IsUnique();

                    b.ToTable("InstanceSettings", (string)null);
                });

            // The only entity here with an integer key. ValueGeneratedOnAdd on an INTEGER primary
            // key lets SQLite assign the next rowid on insert. It also has UpdatedAt instead of
            // ModifiedAt, no Version column, and, unlike InstanceSetting, a Value that may be
            // NULL.
            modelBuilder.Entity("RenlaRa.Domain.Settings.SharedSetting", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER");

                    b.Property<string>("Category")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsEncrypted")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Key")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("UpdatedAt")
                        .HasColumnType("TEXT");

                    // Capped at 10000 in the model, the largest declared length in this file.
                    b.Property<string>("Value")
                        .HasMaxLength(10000)
                        .HasColumnType("TEXT");

                    b.Property<string>("ValueType")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("Category", "Key")
                        .IsUnique();

                    b.ToTable("SharedSettings", (string)null);
                });

            // Key alone is unique, not (Category, Key), so two categories cannot reuse one key.
            // Category is optional, and Value is required with no length cap.
            modelBuilder.Entity("RenlaRa.Domain.Settings.UserPreference", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<string>("Category")
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Key")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Value")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("ValueType")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<int>("Version")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("Key")
                        .IsUnique();

                    b.ToTable("UserPreferences", (string)null);
                });

            // A parser per bank fingerprint and account type, with a non-unique index on that
            // pair. ActiveScriptContent and ActiveVersionNumber are stored on the parser itself,
            // and the database does not tie them to any row in StatementParserVersions.
            modelBuilder.Entity("RenlaRa.Domain.StatementExtractor.StatementParser", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<string>("AccountType")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<string>("ActiveScriptContent")
                        .HasColumnType("TEXT");

                    b.Property<int>("ActiveVersionNumber")
                        .HasColumnType("INTEGER");

                    b.Property<string>("AzureBlobUrl")
                        .HasMaxLength(2000)
                        .HasColumnType("TEXT");

                    b.Property<string>("BankFingerprint")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("BankName")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    // Confidence is a REAL double here and on the versions, unlike the decimal
                    // confidence columns used elsewhere.
                    b.Property<double>("Confidence")
                        .HasColumnType("REAL");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("LastDownloadedAt")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Notes")
                        .HasMaxLength(4000)
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("PublishedAt")
                        .HasColumnType("TEXT");

                    b.Property<int>("Status")
                        .HasColumnType("INTEGER");

                    b.Property<int>("SuccessCount")
                        .HasColumnType("INTEGER");

                    b.Property<int>("UsageCount")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Version")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("BankFingerprint", "AccountType");

                    b.ToTable("StatementParsers", (string)null);
                });

            // Versions cascade from StatementParser, so deleting a parser deletes its whole
            // version history.
            modelBuilder.Entity("RenlaRa.Domain.StatementExtractor.StatementParserVersion", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<double>("Confidence")
                        .HasColumnType("REAL");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("GeneratedBy")
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsActive")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("ParserId")
                        .HasColumnType("TEXT");

                    b.Property<string>("RollbackReason")
                        .HasMaxLength(1000)
                        .HasColumnType("TEXT");

                    b.Property<string>("ScriptContent")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<int>("StatusAtCreation")
                        .HasColumnType("INTEGER");

                    b.Property<int>("VersionNumber")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    // Each parser numbers its versions without repeats, so inserting version 3
                    // twice for one parser fails. Nothing makes IsActive unique per parser, so
                    // several versions may be marked active.
                    b.HasIndex("ParserId", "VersionNumber")
                        .IsUnique();

                    b.ToTable("StatementParserVersions", (string)null);
                });

            // EndingBalance is a required Money complex value, while BeginningBalance, added in
            // the second pass, is an optional owned Money. The two balances use different mapping
            // styles in the same table.
            modelBuilder.Entity("RenlaRa.Domain.Statements.Statement", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("AccountId")
                        .HasColumnType("TEXT");

                    // ContentHash is optional here and not indexed, unlike on Attachment, where it
                    // is required and indexed.
                    b.Property<string>("ContentHash")
                        .HasMaxLength(64)
                        .HasColumnType("TEXT");

                    b.Property<string>("ContentType")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("FileName")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    // IsParsed and ParsedLineCount are separate required columns, and the database
                    // does not tie one to the other.
                    b.Property<bool>("IsParsed")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<int>("ParsedLineCount")
                        .HasColumnType("INTEGER");

                    b.Property<DateOnly>("PeriodEnd")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("PeriodStart")
                        .HasColumnType("TEXT");

                    b.Property<string>("SourceUrl")
                        .HasMaxLength(2000)
                        .HasColumnType("TEXT");

                    b.Property<string>("StoragePath")
                        .IsRequired()
                        .HasMaxLength(1000)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("UploadedAt")
                        .HasColumnType("TEXT");

                    b.Property<int>("Version")
                        .HasColumnType("INTEGER");

                    b.ComplexProperty(typeof(Dictionary<string, object>), "EndingBalance", "RenlaRa.Domain.Statements.Statement.EndingBalance#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("TEXT")
                                .HasColumnName("EndingBalance");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("EndingBalanceCurrency");
                        });

                    b.HasKey("Id");

                    // Not unique, so two statements for one account that end on the same date are
                    // both stored. AccountId has no relationship to Accounts.
                    b.HasIndex("AccountId", "PeriodEnd");

                    b.ToTable("Statements", (string)null);
                });

            // At most one profile per account: the unique index on AccountId rejects a second one,
            // and the cascade from Account removes the profile when its account is deleted.
            modelBuilder.Entity("RenlaRa.Domain.Statements.StatementFetchProfile", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("AccountId")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("DateFormat")
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<string>("DateTextSelector")
                        .HasMaxLength(1000)
                        .HasColumnType("TEXT");

                    b.Property<string>("FailureReason")
                        .HasMaxLength(2000)
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsActive")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime?>("LastFailedFetch")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("LastSuccessfulFetch")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Notes")
                        .HasMaxLength(4000)
                        .HasColumnType("TEXT");

                    b.Property<string>("StatementLinkSelector")
                        .HasMaxLength(1000)
                        .HasColumnType("TEXT");

                    b.Property<string>("StatementsPageUrl")
                        .IsRequired()
                        .HasMaxLength(2000)
                        .HasColumnType("TEXT");

                    b.Property<int>("Version")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("AccountId")
                        .IsUnique();

                    b.ToTable("StatementFetchProfiles", (string)null);
                });

            // Lines cascade from Statement. LineNumber is not part of any unique index, so two
            // lines of one statement may share a number, and Amount is a plain decimal with no
            // currency column.
            modelBuilder.Entity("RenlaRa.Domain.Statements.StatementLine", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("Amount")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("Date")
                        .HasColumnType("TEXT");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(1000)
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsInstallment")
                        .HasColumnType("INTEGER");

                    b.Property<int>("LineNumber")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("RawLine")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("StatementId")
                        .HasColumnType("TEXT");

                    b.Property<string>("TransactionType")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("StatementId");

                    b.ToTable("StatementLines", (string)null);
                });

            // Recurring charges found for an account, cascaded from Account. ConfidenceScore at
            // precision 5 and scale 4 keeps a value like 0.9375 exactly and allows one digit
            // before the point.
            modelBuilder.Entity("RenlaRa.Domain.Subscriptions.DetectedSubscription", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT")
                        .HasColumnName("Id");

                    b.Property<Guid>("AccountId")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("AmountVariance")
                        .HasPrecision(18, 4)
                        .HasColumnType("TEXT");

                    b.Property<int>("AverageIntervalDays")
                        .HasColumnType("INTEGER");

                    b.Property<Guid?>("CategoryId")
                        .HasColumnType("TEXT");

                    b.Property<decimal>("ConfidenceScore")
                        .HasPrecision(5, 4)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("FirstSeenDate")
                        .HasColumnType("TEXT");

                    b.Property<int>("Frequency")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsBusiness")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(false);

                    b.Property<bool>("IsPayeeUserEdited")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(false);

                    b.Property<bool>("IsVariableAmount")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(false);

                    b.Property<DateTime>("LastDetectionRun")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("LastSeenDate")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("NextExpectedDate")
                        .HasColumnType("TEXT");

                    b.Property<int>("OccurrenceCount")
                        .HasColumnType("INTEGER");

                    // PayeeName is required at 500 characters, RawPayeeName is optional at 1000,
                    // and IsPayeeUserEdited above defaults to false.
                    b.Property<string>("PayeeName")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<string>("RawPayeeName")
                        .HasMaxLength(1000)
                        .HasColumnType("TEXT");

                    b.Property<int>("Status")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Version")
                        .IsConcurrencyToken()
                        .HasColumnType("INTEGER");

                    b.ComplexProperty(typeof(Dictionary<string, object>), "Amount", "RenlaRa.Domain.Subscriptions.DetectedSubscription.Amount#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("TEXT")
                                .HasColumnName("Amount");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("CurrencyCode");
                        });

                    b.HasKey("Id");

                    b.HasIndex("AccountId");

                    b.HasIndex("Status");

                    // A named, non-unique index, so the same payee can be recorded twice for one
                    // account. PayeeName leads, so the index also serves lookups by payee alone.
                    b.HasIndex("PayeeName", "AccountId")
                        .HasDatabaseName("IX_DetectedSubscriptions_PayeeName_AccountId");

                    b.ToTable("DetectedSubscriptions", (string)null);
                });

            // One mapping per category through the unique index on CategoryId. ScheduleCLine is a
            // bare integer, and CategoryId has no relationship, so deleting a category leaves its
            // mapping row.
            modelBuilder.Entity("RenlaRa.Domain.Tax.CategoryScheduleCMapping", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("CategoryId")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsUserDefined")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Notes")
                        .HasMaxLength(2000)
                        .HasColumnType("TEXT");

                    b.Property<int>("ScheduleCLine")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Version")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("CategoryId")
                        .IsUnique();

                    b.ToTable("CategoryScheduleCMappings", (string)null);
                });

            // The counters of one run are plain integers. The model holds no rule linking them,
            // for example among UnanimousCount, MajorityCount, ConflictCount and TotalPayeeGroups.
            modelBuilder.Entity("RenlaRa.Domain.Transactions.RecategorizationRun", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT")
                        .HasColumnName("Id");

                    b.Property<int>("AmazonMatchedCount")
                        .HasColumnType("INTEGER");

                    b.Property<int>("ChangedCount")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime?>("CompletedAt")
                        .HasColumnType("TEXT");

                    b.Property<int>("ConflictCount")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsReverted")
                        .HasColumnType("INTEGER");

                    b.Property<int>("MajorityCount")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProvidersUsed")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("RevertedAt")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("StartedAt")
                        .HasColumnType("TEXT");

                    b.Property<int>("TotalPayeeGroups")
                        .HasColumnType("INTEGER");

                    b.Property<int>("TotalTransactions")
                        .HasColumnType("INTEGER");

                    b.Property<int>("UnanimousCount")
                        .HasColumnType("INTEGER");

                    b.Property<int>("UserResolvedCount")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Version")
                        .IsConcurrencyToken()
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("IsReverted");

                    // A descending index on StartedAt serves listing runs newest first. IsReverted
                    // has its own index above.
                    b.HasIndex("StartedAt")
                        .IsDescending();

                    b.ToTable("RecategorizationRuns", (string)null);
                });

            // Before and after values per transaction for one run, cascaded from
            // RecategorizationRun, so deleting a run deletes its snapshots. TransactionId has no
            // relationship to Transactions.
            modelBuilder.Entity("RenlaRa.Domain.Transactions.RecategorizationSnapshot", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<string>("ConsensusDetails")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<bool>("HadSplits")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsAmazonMatch")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("NewCategoryId")
                        .HasColumnType("TEXT");

                    b.Property<string>("NewCategoryMethod")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    // NewConfidence and PreviousConfidence declare precision 9 and scale 4, while
                    // Transaction.CategoryConfidence and AiConfidenceScore declare none. Values
                    // copied between them keep whatever digits the decimal had.
                    b.Property<decimal?>("NewConfidence")
                        .HasPrecision(9, 4)
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("PreviousCategoryId")
                        .HasColumnType("TEXT");

                    b.Property<string>("PreviousCategoryMethod")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<int>("PreviousCategorySource")
                        .HasColumnType("INTEGER");

                    b.Property<decimal?>("PreviousConfidence")
                        .HasPrecision(9, 4)
                        .HasColumnType("TEXT");

                    b.Property<string>("PreviousSplitsJson")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("RunId")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("TransactionId")
                        .HasColumnType("TEXT");

                    b.Property<bool>("WasReverted")
                        .HasColumnType("INTEGER");

                    b.HasKey("Id");

                    b.HasIndex("RunId");

                    b.HasIndex("TransactionId");

                    b.ToTable("RecategorizationSnapshots", (string)null);
                });

            // The central table. Amount is a required Money value in columns Amount and
            // CurrencyCode, and Commission, OriginalAmount and PricePerShare are optional owned
            // Money values added later. Splits cascade from a transaction, and a transaction
            // cascades from its Account.
            modelBuilder.Entity("RenlaRa.Domain.Transactions.Transaction", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT")
                        .HasColumnName("Id");

                    b.Property<Guid>("AccountId")
                        .HasColumnType("TEXT");

                    // The property names use Ai while the columns use AI, set by HasColumnName.
                    // LINQ uses the property name and raw SQL the column name, such as
                    // AIConfidenceScore.
                    b.Property<decimal?>("AiConfidenceScore")
                        .HasColumnType("TEXT")
                        .HasColumnName("AIConfidenceScore");

                    b.Property<string>("AiProviderName")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT")
                        .HasColumnName("AIProviderName");

                    b.Property<Guid?>("AiSuggestedCategoryId")
                        .HasColumnType("TEXT")
                        .HasColumnName("AISuggestedCategoryId");

                    b.Property<string>("AiSuggestedCategoryName")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT")
                        .HasColumnName("AISuggestedCategoryName");

                    b.Property<string>("AiSuggestedParentCategoryName")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT")
                        .HasColumnName("AISuggestedParentCategoryName");

                    b.Property<Guid?>("AmazonOrderId")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("BusinessId")
                        .HasColumnType("TEXT");

                    // BusinessPortion is optional at scale 2. BusinessType beside it is a required
                    // bare integer with its own index.
                    b.Property<decimal?>("BusinessPortion")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");

                    b.Property<int>("BusinessType")
                        .HasColumnType("INTEGER");

                    b.Property<decimal?>("CategoryConfidence")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("CategoryId")
                        .HasColumnType("TEXT");

                    b.Property<string>("CategoryMethod")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    // CategorySource defaults to 0 in the database, so an insert that omits it
                    // stores 0.
                    b.Property<int>("CategorySource")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(0);

                    b.Property<string>("CheckNumber")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    // ClearedDate and PostDate are DateOnly, while ImportedAt and ProcessedAt are
                    // DateTime, so the row mixes date-only and date-time values.
                    b.Property<DateOnly?>("ClearedDate")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<DateOnly>("Date")
                        .HasColumnType("TEXT");

                    b.Property<string>("ExternalTransactionId")
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<string>("ImportId")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("ImportSource")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("ImportedAt")
                        .HasColumnType("TEXT");

                    b.Property<int?>("InvestmentAction")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsBankPending")
                        .HasColumnType("INTEGER");

                    b.Property<Guid?>("LinkedAccountId")
                        .HasColumnType("TEXT");

                    b.Property<int?>("MatchConfidencePercent")
                        .HasColumnType("INTEGER");

                    b.Property<string>("MatchReason")
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<string>("MatchType")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    // MatchedToTransactionId and TransferPairId hold ids that are not backed by
                    // any relationship. Deleting the row they name leaves the Guid behind.
                    b.Property<Guid?>("MatchedToTransactionId")
                        .HasColumnType("TEXT");

                    b.Property<string>("Memo")
                        .HasMaxLength(2000)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    // PayeeDisplayName and PayeeOriginalName are both required, and PayeeId beside
                    // them is a loose Guid.
                    b.Property<string>("PayeeDisplayName")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("PayeeId")
                        .HasColumnType("TEXT");

                    b.Property<string>("PayeeOriginalName")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<string>("PlaidCategory")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<DateOnly?>("PostDate")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("ProcessedAt")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("RecurringId")
                        .HasColumnType("TEXT");

                    b.Property<string>("Reference")
                        .HasMaxLength(100)
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("SecurityId")
                        .HasColumnType("TEXT");

                    // Shares is nullable at scale 8. Only rows that carry a share quantity hold a
                    // value.
                    b.Property<decimal?>("Shares")
                        .HasPrecision(18, 8)
                        .HasColumnType("TEXT");

                    b.Property<int>("Status")
                        .HasColumnType("INTEGER");

                    b.Property<int>("TransactionCode")
                        .HasColumnType("INTEGER");

                    b.Property<Guid?>("TransferPairId")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("VendorId")
                        .HasColumnType("TEXT");

                    b.Property<int>("Version")
                        .IsConcurrencyToken()
                        .HasColumnType("INTEGER");

                    b.ComplexProperty(typeof(Dictionary<string, object>), "Amount", "RenlaRa.Domain.Transactions.Transaction.Amount#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("TEXT")
                                .HasColumnName("Amount");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("CurrencyCode");
                        });

                    b.HasKey("Id");

                    b.HasIndex("AccountId");

                    b.HasIndex("BusinessType");

                    b.HasIndex("CategoryId");

                    // The single-column indexes on BusinessType, CategoryId, Date, SecurityId and
                    // Status sit beside the composites below. A filter on Date alone cannot use
                    // the (AccountId, Date) index, so it is served by this one.
                    b.HasIndex("Date");

                    b.HasIndex("SecurityId");

                    b.HasIndex("Status");

                    b.HasIndex("AccountId", "Date");

                    // Unique on (AccountId, ImportId) but filtered to rows with a non-NULL
                    // ImportId. Importing the same ImportId twice into one account fails, while
                    // any number of rows without an ImportId are allowed. The filter is raw SQL,
                    // so its quoted column name must match the table exactly.
                    b.HasIndex("AccountId", "ImportId")
                        .IsUnique()
                        .HasFilter("\"ImportId\" IS NOT NULL");

                    b.HasIndex("AccountId", "SecurityId");

                    // A named, filtered index that holds only rows where both LinkedAccountId and
                    // ExternalTransactionId are set, so rows with NULL in either do not enter it.
                    // It is not unique, unlike the same pair on PendingBankTransactions.
                    b.HasIndex("LinkedAccountId", "ExternalTransactionId")
                        .HasDatabaseName("IX_Transaction_BankSync")
                        .HasFilter("\"LinkedAccountId\" IS NOT NULL AND \"ExternalTransactionId\" IS NOT NULL");

                    // Serves queries that fix account and status and then filter or group by
                    // category. It also covers the (AccountId) and (AccountId, Status) prefixes.
                    b.HasIndex("AccountId", "Status", "CategoryId")
                        .HasDatabaseName("IX_Transactions_AccountId_Status_CategoryId");

                    b.ToTable("Transactions", (string)null);
                });

            // Each split has its own Money Amount and a required CategoryId, cascades from
            // Transaction, and has no relationship on CategoryId. Nothing requires the splits to
            // add up to the parent, so 60.00 and 30.00 under 100.00 are accepted.
            modelBuilder.Entity("RenlaRa.Domain.Transactions.TransactionSplit", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT")
                        .HasColumnName("Id");

                    b.Property<decimal?>("BusinessPortion")
                        .HasPrecision(18, 2)
                        .HasColumnType("TEXT");

                    b.Property<int>("BusinessType")
                        .HasColumnType("INTEGER");

                    b.Property<Guid>("CategoryId")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<int>("DisplayOrder")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Memo")
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("TransactionId")
                        .HasColumnType("TEXT");

                    b.ComplexProperty(typeof(Dictionary<string, object>), "Amount", "RenlaRa.Domain.Transactions.TransactionSplit.Amount#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("TEXT")
                                .HasColumnName("Amount");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("CurrencyCode");
                        });

                    b.HasKey("Id");

                    b.HasIndex("CategoryId");

                    b.HasIndex("TransactionId");

                    b.ToTable("TransactionSplits", (string)null);
                });

            // Vendors own one Address, added later with an Address column prefix. Version is not a
            // concurrency token here, unlike on Customer.
            modelBuilder.Entity("RenlaRa.Domain.Vendors.Vendor", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<string>("AccountNumber")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<string>("ContactName")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("DefaultCategoryId")
                        .HasColumnType("TEXT");

                    b.Property<int?>("DefaultPaymentMethod")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Email")
                        .HasMaxLength(255)
                        .HasColumnType("TEXT");

                    b.Property<string>("EncryptedTaxId")
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<bool>("Is1099Eligible")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsActive")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("TEXT");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("Notes")
                        .HasMaxLength(4000)
                        .HasColumnType("TEXT");

                    b.Property<string>("Phone")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    b.Property<int?>("TaxIdType")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Version")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Website")
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("Name");

                    b.ToTable("Vendors", (string)null);
                });

            // Timestamp is a DateTimeOffset stored as TEXT, so the offset is kept in the string.
            // The log rows are indexed by MachineName and Timestamp.
            modelBuilder.Entity("RenlaRa.Infrastructure.Data.DataModels.AppLogEntry", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("TEXT");

                    b.Property<string>("AppVersion")
                        .HasMaxLength(50)
                        .HasColumnType("TEXT");

                    // Exception, MessageTemplate and Properties are unbounded TEXT, and only Level
                    // and Message are required.
                    b.Property<string>("Exception")
                        .HasColumnType("TEXT");

                    b.Property<string>("Level")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("TEXT");

                    b.Property<string>("MachineName")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.Property<string>("Message")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("MessageTemplate")
                        .HasColumnType("TEXT");

                    b.Property<int?>("ProcessId")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Properties")
                        .HasColumnType("TEXT");

                    b.Property<string>("SourceContext")
                        .HasMaxLength(500)
                        .HasColumnType("TEXT");

                    b.Property<DateTimeOffset>("Timestamp")
                        .HasColumnType("TEXT");

                    b.Property<string>("UserName")
                        .HasMaxLength(200)
                        .HasColumnType("TEXT");

                    b.HasKey("Id");

                    b.HasIndex("MachineName");

                    b.HasIndex("Timestamp");

                    b.ToTable("AppLogs", (string)null);
                });

            // A bare join table keyed on (TransactionId, TagId), so a tag is attached to a
            // transaction at most once. No relationship is declared for either column, so deleting
            // a transaction or a tag leaves its rows here. The TagId index serves lookups from the
            // tag side.
            modelBuilder.Entity("RenlaRa.Infrastructure.Data.DataModels.TransactionTag", b =>
                {
                    b.Property<Guid>("TransactionId")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("TagId")
                        .HasColumnType("TEXT");

                    b.HasKey("TransactionId", "TagId");

                    b.HasIndex("TagId");

                    b.ToTable("TransactionTags", (string)null);
                });

            // Second pass. Entity with a name already declared returns the same type, so these
            // blocks add owned types and relationships to it without redefining it. This block
            // adds two owned types stored in the Accounts table.
            modelBuilder.Entity("RenlaRa.Domain.Accounts.Account", b =>
                {
                    // OwnsOne mapped to the owner's own table splits that table: AccountNumber
                    // lives in columns of Accounts and is keyed by AccountId. The navigation is
                    // not marked required, so the dependent is optional and its columns are
                    // created nullable in the shared table.
                    b.OwnsOne("RenlaRa.Domain.Accounts.AccountNumber", "AccountNumber", b1 =>
                        {
                            b1.Property<Guid>("AccountId")
                                .HasColumnType("TEXT");

                            // HasColumnName stores this property in column AccountNumberLastFour,
                            // so the owned property name and the stored column name differ.
                            b1.Property<string>("LastFourDigits")
                                .IsRequired()
                                .HasMaxLength(4)
                                .HasColumnType("TEXT")
                                .HasColumnName("AccountNumberLastFour");

                            b1.Property<string>("MaskedNumber")
                                .IsRequired()
                                .HasMaxLength(50)
                                .HasColumnType("TEXT")
                                .HasColumnName("AccountNumberMasked");

                            // The owned type's key is the owner's key, which makes the link one to
                            // one: each Accounts row holds at most one AccountNumber.
                            b1.HasKey("AccountId");

                            b1.ToTable("Accounts");

                            // WithOwner points AccountId back at the owning Account. In the shared
                            // table, this key and the owner's Id are one column.
                            b1.WithOwner()
                                .HasForeignKey("AccountId");
                        });

                    // A second owned type in the same Accounts table, with four columns prefixed
                    // Institution. Only Name is required within it, and the navigation is optional
                    // as well.
                    b.OwnsOne("RenlaRa.Domain.Accounts.Institution", "Institution", b1 =>
                        {
                            b1.Property<Guid>("AccountId")
                                .HasColumnType("TEXT");

                            b1.Property<string>("Name")
                                .IsRequired()
                                .HasMaxLength(200)
                                .HasColumnType("TEXT")
                                .HasColumnName("InstitutionName");

                            b1.Property<string>("Phone")
                                .HasMaxLength(50)
                                .HasColumnType("TEXT")
                                .HasColumnName("InstitutionPhone");

                            b1.Property<string>("RoutingNumber")
                                .HasMaxLength(20)
                                .HasColumnType("TEXT")
                                .HasColumnName("InstitutionRoutingNumber");

                            b1.Property<string>("Website")
                                .HasMaxLength(500)
                                .HasColumnType("TEXT")
                                .HasColumnName("InstitutionWebsite");

                            b1.HasKey("AccountId");

                            b1.ToTable("Accounts");

                            b1.WithOwner()
                                .HasForeignKey("AccountId");
                        });

                    // Registers the owned navigations on Account. Neither call adds IsRequired,
                    // which keeps both owned types optional.
                    b.Navigation("AccountNumber");

                    b.Navigation("Institution");
                });

            // Both sides of the join cascade: deleting an AmazonCharge removes its rows through
            // ChargeId, and deleting an AmazonOrder removes its rows through OrderId. Only the
            // charge side has a collection; the order side uses WithMany() with no navigation.
            modelBuilder.Entity("RenlaRa.Domain.Amazon.AmazonChargeOrder", b =>
                {
                    b.HasOne("RenlaRa.Domain.Amazon.AmazonCharge", "Charge")
                        .WithMany("ChargeOrders")
                        .HasForeignKey("ChargeId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("RenlaRa.Domain.Amazon.AmazonOrder", "Order")
                        .WithMany()
                        .HasForeignKey("OrderId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Charge");

                    b.Navigation("Order");
                });

            // HasOne with a null navigation name creates the relationship without a navigation on
            // AmazonInvoice, and AmazonCapture gets no collection either. Deleting a capture
            // deletes its invoices and, through the next block, their items.
            modelBuilder.Entity("RenlaRa.Domain.Amazon.AmazonInvoice", b =>
                {
                    b.HasOne("RenlaRa.Domain.Amazon.AmazonCapture", null)
                        .WithMany()
                        .HasForeignKey("CaptureId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // A cascade from invoice to items, with the collection Items on AmazonInvoice.
            // Together with the block above, removing one capture removes its invoices and their
            // items in two steps.
            modelBuilder.Entity("RenlaRa.Domain.Amazon.AmazonInvoiceItem", b =>
                {
                    b.HasOne("RenlaRa.Domain.Amazon.AmazonInvoice", null)
                        .WithMany("Items")
                        .HasForeignKey("InvoiceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("RenlaRa.Domain.Amazon.AmazonOrderItem", b =>
                {
                    b.HasOne("RenlaRa.Domain.Amazon.AmazonOrder", null)
                        .WithMany("Items")
                        .HasForeignKey("OrderId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // A cascade from Attachment to AttachmentLink through the Links collection. Setting
            // IsDeleted does not trigger it; only deleting the attachment row does.
            modelBuilder.Entity("RenlaRa.Domain.Attachments.AttachmentLink", b =>
                {
                    b.HasOne("RenlaRa.Domain.Attachments.Attachment", null)
                        .WithMany("Links")
                        .HasForeignKey("AttachmentId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // A required cascade from BankConnection, navigable both ways: Connection on the
            // linked account and LinkedAccounts on the connection.
            modelBuilder.Entity("RenlaRa.Domain.Banking.LinkedBankAccount", b =>
                {
                    b.HasOne("RenlaRa.Domain.Banking.BankConnection", "Connection")
                        .WithMany("LinkedAccounts")
                        .HasForeignKey("ConnectionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Connection");
                });

            // A required cascade from LinkedBankAccount, with a navigation on the pending side
            // only. Deleting a connection reaches these rows through the block above, while
            // InternalAccountId gets no rule at all.
            modelBuilder.Entity("RenlaRa.Domain.Banking.PendingBankTransaction", b =>
                {
                    b.HasOne("RenlaRa.Domain.Banking.LinkedBankAccount", "LinkedAccount")
                        .WithMany()
                        .HasForeignKey("LinkedAccountId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("LinkedAccount");
                });

            // Deleting a BillReminder deletes its BillPayments. The Payments collection is on the
            // reminder, and the payment has no navigation back.
            modelBuilder.Entity("RenlaRa.Domain.Billing.BillPayment", b =>
                {
                    b.HasOne("RenlaRa.Domain.Billing.BillReminder", null)
                        .WithMany("Payments")
                        .HasForeignKey("BillReminderId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // A cascade from Budget to BudgetCategory through the Categories collection, so
            // deleting a budget removes all its lines.
            modelBuilder.Entity("RenlaRa.Domain.Budgeting.BudgetCategory", b =>
                {
                    b.HasOne("RenlaRa.Domain.Budgeting.Budget", null)
                        .WithMany("Categories")
                        .HasForeignKey("BudgetId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // PayeeMasterId is a non-nullable Guid and the relationship is required, so every
            // pattern must name an existing payee master once the foreign key is in place.
            modelBuilder.Entity("RenlaRa.Domain.Categorization.PayeePattern", b =>
                {
                    b.HasOne("RenlaRa.Domain.Categorization.PayeeMaster", null)
                        .WithMany("Patterns")
                        .HasForeignKey("PayeeMasterId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Deleting a ChatSession deletes its messages through SessionId. The Messages
            // collection is registered again in the third pass.
            modelBuilder.Entity("RenlaRa.Domain.Chat.ChatMessage", b =>
                {
                    b.HasOne("RenlaRa.Domain.Chat.ChatSession", null)
                        .WithMany("Messages")
                        .HasForeignKey("SessionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // The Address type is owned twice by Customer under two navigation names, each mapped
            // to its own six columns in Customers with a Billing or Shipping prefix. The key and
            // foreign key is CustomerId in both.
            modelBuilder.Entity("RenlaRa.Domain.Customers.Customer", b =>
                {
                    b.OwnsOne("RenlaRa.Domain.Customers.Address", "BillingAddress", b1 =>
                        {
                            b1.Property<Guid>("CustomerId")
                                .HasColumnType("TEXT");

                            // City, Country, Line1, PostalCode and State are required within the
                            // address and Line2 is optional. The navigation itself is not
                            // required, so the whole address may still be absent.
                            b1.Property<string>("City")
                                .IsRequired()
                                .HasMaxLength(100)
                                .HasColumnType("TEXT")
                                .HasColumnName("BillingCity");

                            b1.Property<string>("Country")
                                .IsRequired()
                                .HasMaxLength(50)
                                .HasColumnType("TEXT")
                                .HasColumnName("BillingCountry");

                            b1.Property<string>("Line1")
                                .IsRequired()
                                .HasMaxLength(200)
                                .HasColumnType("TEXT")
                                .HasColumnName("BillingLine1");

                            b1.Property<string>("Line2")
                                .HasMaxLength(200)
                                .HasColumnType("TEXT")
                                .HasColumnName("BillingLine2");

                            b1.Property<string>("PostalCode")
                                .IsRequired()
                                .HasMaxLength(20)
                                .HasColumnType("TEXT")
                                .HasColumnName("BillingPostalCode");

                            b1.Property<string>("State")
                                .IsRequired()
                                .HasMaxLength(50)
                                .HasColumnType("TEXT")
                                .HasColumnName("BillingState");

                            b1.HasKey("CustomerId");

                            b1.ToTable("Customers");

                            b1.WithOwner()
                                .HasForeignKey("CustomerId");
                        });

                    // In the table, ShippingAddress does not depend on
                    // ShippingAddressSameAsBilling: the flag neither clears nor fills these
                    // columns.
                    b.OwnsOne("RenlaRa.Domain.Customers.Address", "ShippingAddress", b1 =>
                        {
                            b1.Property<Guid>("CustomerId")
                                .HasColumnType("TEXT");

                            b1.Property<string>("City")
                                .IsRequired()
                                .HasMaxLength(100)
                                .HasColumnType("TEXT")
                                .HasColumnName("ShippingCity");

                            b1.Property<string>("Country")
                                .IsRequired()
                                .HasMaxLength(50)
                                .HasColumnType("TEXT")
                                .HasColumnName("ShippingCountry");

                            b1.Property<string>("Line1")
                                .IsRequired()
                                .HasMaxLength(200)
                                .HasColumnType("TEXT")
                                .HasColumnName("ShippingLine1");

                            b1.Property<string>("Line2")
                                .HasMaxLength(200)
                                .HasColumnType("TEXT")
                                .HasColumnName("ShippingLine2");

                            b1.Property<string>("PostalCode")
                                .IsRequired()
                                .HasMaxLength(20)
                                .HasColumnType("TEXT")
                                .HasColumnName("ShippingPostalCode");

                            b1.Property<string>("State")
                                .IsRequired()
                                .HasMaxLength(50)
                                .HasColumnType("TEXT")
                                .HasColumnName("ShippingState");

                            b1.HasKey("CustomerId");

                            b1.ToTable("Customers");

                            b1.WithOwner()
                                .HasForeignKey("CustomerId");
                        });

                    b.Navigation("BillingAddress");

                    b.Navigation("ShippingAddress");
                });

            // Holding points at Security with Restrict, so a security that still has holdings
            // cannot be deleted. The Security navigation exists on the holding only.
            modelBuilder.Entity("RenlaRa.Domain.Investments.Holding", b =>
                {
                    b.HasOne("RenlaRa.Domain.Investments.Security", "Security")
                        .WithMany()
                        .HasForeignKey("SecurityId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    // WalletConnectionId is optional and uses SetNull: deleting a wallet
                    // connection keeps its holdings and clears their WalletConnectionId. Wallet
                    // connections cascade from accounts, so deleting an account can clear this
                    // column on holdings that remain.
                    b.HasOne("RenlaRa.Domain.Investments.WalletConnection", null)
                        .WithMany()
                        .HasForeignKey("WalletConnectionId")
                        .OnDelete(DeleteBehavior.SetNull);

                    // Money is owned four times here under different navigation names, each as a
                    // pair of explicitly named columns in Holdings, keyed by HoldingId.
                    b.OwnsOne("RenlaRa.Domain.Common.Money", "CostBasis", b1 =>
                        {
                            b1.Property<Guid>("HoldingId")
                                .HasColumnType("TEXT");

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("TEXT")
                                .HasColumnName("CostBasis");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("CostBasisCurrency");

                            b1.HasKey("HoldingId");

                            b1.ToTable("Holdings");

                            b1.WithOwner()
                                .HasForeignKey("HoldingId");
                        });

                    b.OwnsOne("RenlaRa.Domain.Common.Money", "InstitutionValue", b1 =>
                        {
                            b1.Property<Guid>("HoldingId")
                                .HasColumnType("TEXT");

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("TEXT")
                                .HasColumnName("InstitutionValue");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("InstitutionValueCurrency");

                            b1.HasKey("HoldingId");

                            b1.ToTable("Holdings");

                            b1.WithOwner()
                                .HasForeignKey("HoldingId");
                        });

                    b.OwnsOne("RenlaRa.Domain.Common.Money", "TotalRealizedGainLoss", b1 =>
                        {
                            b1.Property<Guid>("HoldingId")
                                .HasColumnType("TEXT");

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("TEXT")
                                .HasColumnName("TotalRealizedGainLoss");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("TotalRealizedGainLossCurrency");

                            b1.HasKey("HoldingId");

                            b1.ToTable("Holdings");

                            b1.WithOwner()
                                .HasForeignKey("HoldingId");
                        });

                    b.OwnsOne("RenlaRa.Domain.Common.Money", "VestedValue", b1 =>
                        {
                            b1.Property<Guid>("HoldingId")
                                .HasColumnType("TEXT");

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("TEXT")
                                .HasColumnName("VestedValue");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("VestedValueCurrency");

                            b1.HasKey("HoldingId");

                            b1.ToTable("Holdings");

                            b1.WithOwner()
                                .HasForeignKey("HoldingId");
                        });

                    // CostBasis and TotalRealizedGainLoss are marked required, so those owned
                    // values must exist for every holding. InstitutionValue and VestedValue stay
                    // optional and may be absent.
                    b.Navigation("CostBasis")
                        .IsRequired();

                    b.Navigation("InstitutionValue");

                    b.Navigation("Security");

                    b.Navigation("TotalRealizedGainLoss")
                        .IsRequired();

                    b.Navigation("VestedValue");
                });

            // This link to Security has no IsRequired because SecurityId is a nullable Guid.
            // Restrict still applies to every row that does name a security.
            modelBuilder.Entity("RenlaRa.Domain.Investments.InvestmentTransaction", b =>
                {
                    b.HasOne("RenlaRa.Domain.Investments.Security", "Security")
                        .WithMany()
                        .HasForeignKey("SecurityId")
                        .OnDelete(DeleteBehavior.Restrict);

                    // Fees is an optional owned Money, so a transaction can have no fees value at
                    // all, which is different from fees of 0.00.
                    b.OwnsOne("RenlaRa.Domain.Common.Money", "Fees", b1 =>
                        {
                            b1.Property<Guid>("InvestmentTransactionId")
                                .HasColumnType("TEXT");

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("TEXT")
                                .HasColumnName("Fees");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("FeesCurrency");

                            b1.HasKey("InvestmentTransactionId");

                            b1.ToTable("InvestmentTransactions");

                            b1.WithOwner()
                                .HasForeignKey("InvestmentTransactionId");
                        });

                    b.Navigation("Fees");

                    b.Navigation("Security");
                });

            // A cascade from BrokerConnection to LinkedBrokerAccount, navigable both ways, in the
            // same shape as the bank side.
            modelBuilder.Entity("RenlaRa.Domain.Investments.LinkedBrokerAccount", b =>
                {
                    b.HasOne("RenlaRa.Domain.Investments.BrokerConnection", "Connection")
                        .WithMany("LinkedAccounts")
                        .HasForeignKey("ConnectionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Connection");
                });

            // Price history cascades from Security through PriceHistoryEntries, while holdings
            // restrict. A security with only price rows can be deleted and takes its history with
            // it, but one with any holding cannot be deleted.
            modelBuilder.Entity("RenlaRa.Domain.Investments.PriceHistory", b =>
                {
                    b.HasOne("RenlaRa.Domain.Investments.Security", null)
                        .WithMany("PriceHistoryEntries")
                        .HasForeignKey("SecurityId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // The four prices are owned Money at scale 8, so a price such as 0.00001234
                    // keeps its digits. Only ClosePrice is required; the open, high and low prices
                    // may be absent.
                    b.OwnsOne("RenlaRa.Domain.Common.Money", "ClosePrice", b1 =>
                        {
                            b1.Property<Guid>("PriceHistoryId")
                                .HasColumnType("TEXT");

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 8)
                                .HasColumnType("TEXT")
                                .HasColumnName("ClosePrice");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("ClosePriceCurrency");

                            b1.HasKey("PriceHistoryId");

                            b1.ToTable("PriceHistory");

                            b1.WithOwner()
                                .HasForeignKey("PriceHistoryId");
                        });

                    b.OwnsOne("RenlaRa.Domain.Common.Money", "HighPrice", b1 =>
                        {
                            b1.Property<Guid>("PriceHistoryId")
                                .HasColumnType("TEXT");

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 8)
                                .HasColumnType("TEXT")
                                .HasColumnName("HighPrice");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("HighPriceCurrency");

                            b1.HasKey("PriceHistoryId");

                            b1.ToTable("PriceHistory");

                            b1.WithOwner()
                                .HasForeignKey("PriceHistoryId");
                        });

                    b.OwnsOne("RenlaRa.Domain.Common.Money", "LowPrice", b1 =>
                        {
                            b1.Property<Guid>("PriceHistoryId")
                                .HasColumnType("TEXT");

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 8)
                                .HasColumnType("TEXT")
                                .HasColumnName("LowPrice");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("LowPriceCurrency");

                            b1.HasKey("PriceHistoryId");

                            b1.ToTable("PriceHistory");

                            b1.WithOwner()
                                .HasForeignKey("PriceHistoryId");
                        });

                    b.OwnsOne("RenlaRa.Domain.Common.Money", "OpenPrice", b1 =>
                        {
                            b1.Property<Guid>("PriceHistoryId")
                                .HasColumnType("TEXT");

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 8)
                                .HasColumnType("TEXT")
                                .HasColumnName("OpenPrice");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("OpenPriceCurrency");

                            b1.HasKey("PriceHistoryId");

                            b1.ToTable("PriceHistory");

                            b1.WithOwner()
                                .HasForeignKey("PriceHistoryId");
                        });

                    b.Navigation("ClosePrice")
                        .IsRequired();

                    b.Navigation("HighPrice");

                    b.Navigation("LowPrice");

                    b.Navigation("OpenPrice");
                });

            // Security owns LastPrice and PreviousClosePrice as optional Money at scale 8 in the
            // Securities table, so a security can have neither.
            modelBuilder.Entity("RenlaRa.Domain.Investments.Security", b =>
                {
                    b.OwnsOne("RenlaRa.Domain.Common.Money", "LastPrice", b1 =>
                        {
                            b1.Property<Guid>("SecurityId")
                                .HasColumnType("TEXT");

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 8)
                                .HasColumnType("TEXT")
                                .HasColumnName("LastPrice");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("LastPriceCurrency");

                            b1.HasKey("SecurityId");

                            b1.ToTable("Securities");

                            b1.WithOwner()
                                .HasForeignKey("SecurityId");
                        });

                    b.OwnsOne("RenlaRa.Domain.Common.Money", "PreviousClosePrice", b1 =>
                        {
                            b1.Property<Guid>("SecurityId")
                                .HasColumnType("TEXT");

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 8)
                                .HasColumnType("TEXT")
                                .HasColumnName("PreviousClosePrice");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("PreviousClosePriceCurrency");

                            b1.HasKey("SecurityId");

                            b1.ToTable("Securities");

                            b1.WithOwner()
                                .HasForeignKey("SecurityId");
                        });

                    b.Navigation("LastPrice");

                    b.Navigation("PreviousClosePrice");
                });

            // Deleting an Account deletes its wallet connections, which in turn sets
            // WalletConnectionId to NULL on any holding that named them.
            modelBuilder.Entity("RenlaRa.Domain.Investments.WalletConnection", b =>
                {
                    b.HasOne("RenlaRa.Domain.Accounts.Account", null)
                        .WithMany()
                        .HasForeignKey("AccountId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Restrict from Customer to Invoice: deleting a customer that has invoices fails. No
            // navigation exists on either side.
            modelBuilder.Entity("RenlaRa.Domain.Invoicing.Invoice", b =>
                {
                    b.HasOne("RenlaRa.Domain.Customers.Customer", null)
                        .WithMany()
                        .HasForeignKey("CustomerId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            // A cascade to activities with no collection on Invoice. The activity rows go with the
            // invoice but are not loaded through it.
            modelBuilder.Entity("RenlaRa.Domain.Invoicing.InvoiceActivity", b =>
                {
                    b.HasOne("RenlaRa.Domain.Invoicing.Invoice", null)
                        .WithMany()
                        .HasForeignKey("InvoiceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Line items and payments cascade from Invoice through LineItems and Payments.
            // Deleting an invoice removes both, along with its activities.
            modelBuilder.Entity("RenlaRa.Domain.Invoicing.InvoiceLineItem", b =>
                {
                    b.HasOne("RenlaRa.Domain.Invoicing.Invoice", null)
                        .WithMany("LineItems")
                        .HasForeignKey("InvoiceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("RenlaRa.Domain.Invoicing.InvoicePayment", b =>
                {
                    b.HasOne("RenlaRa.Domain.Invoicing.Invoice", null)
                        .WithMany("Payments")
                        .HasForeignKey("InvoiceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Template lines cascade from RecurringInvoice through TemplateLineItems. No
            // relationship ties a RecurringInvoice to Invoices or ScheduledInvoiceSends, so
            // deleting one affects only these lines.
            modelBuilder.Entity("RenlaRa.Domain.Invoicing.RecurringInvoiceLineItem", b =>
                {
                    b.HasOne("RenlaRa.Domain.Invoicing.RecurringInvoice", null)
                        .WithMany("TemplateLineItems")
                        .HasForeignKey("RecurringInvoiceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Settlement owns two Money values on top of its five complex ones: CalculatedNet is
            // required and RoundingVariance optional, both in the Settlements table.
            modelBuilder.Entity("RenlaRa.Domain.Marketplace.Settlement", b =>
                {
                    b.OwnsOne("RenlaRa.Domain.Common.Money", "CalculatedNet", b1 =>
                        {
                            b1.Property<Guid>("SettlementId")
                                .HasColumnType("TEXT");

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("TEXT")
                                .HasColumnName("CalculatedNet");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("CalculatedNetCurrency");

                            b1.HasKey("SettlementId");

                            b1.ToTable("Settlements");

                            b1.WithOwner()
                                .HasForeignKey("SettlementId");
                        });

                    b.OwnsOne("RenlaRa.Domain.Common.Money", "RoundingVariance", b1 =>
                        {
                            b1.Property<Guid>("SettlementId")
                                .HasColumnType("TEXT");

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("TEXT")
                                .HasColumnName("RoundingVariance");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("RoundingVarianceCurrency");

                            b1.HasKey("SettlementId");

                            b1.ToTable("Settlements");

                            b1.WithOwner()
                                .HasForeignKey("SettlementId");
                        });

                    b.Navigation("CalculatedNet")
                        .IsRequired();

                    b.Navigation("RoundingVariance");
                });

            // Settlement lines cascade from Settlement through Lines. MarketplaceAccount has no
            // relationship to settlements, so deleting a marketplace account does not touch them.
            modelBuilder.Entity("RenlaRa.Domain.Marketplace.SettlementLine", b =>
                {
                    b.HasOne("RenlaRa.Domain.Marketplace.Settlement", null)
                        .WithMany("Lines")
                        .HasForeignKey("SettlementId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Restrict from Vehicle to MileageEntry: a vehicle with trips cannot be deleted, and
            // trips have no navigation to their vehicle.
            modelBuilder.Entity("RenlaRa.Domain.Mileage.MileageEntry", b =>
                {
                    b.HasOne("RenlaRa.Domain.Mileage.Vehicle", null)
                        .WithMany()
                        .HasForeignKey("VehicleId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            // A cascade from StatementParser to its Versions collection.
            modelBuilder.Entity("RenlaRa.Domain.StatementExtractor.StatementParserVersion", b =>
                {
                    b.HasOne("RenlaRa.Domain.StatementExtractor.StatementParser", null)
                        .WithMany("Versions")
                        .HasForeignKey("ParserId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // BeginningBalance is an optional owned Money, so a statement may lack one, while
            // EndingBalance, a required complex value, is always present.
            modelBuilder.Entity("RenlaRa.Domain.Statements.Statement", b =>
                {
                    b.OwnsOne("RenlaRa.Domain.Common.Money", "BeginningBalance", b1 =>
                        {
                            b1.Property<Guid>("StatementId")
                                .HasColumnType("TEXT");

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("TEXT")
                                .HasColumnName("BeginningBalance");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("BeginningBalanceCurrency");

                            b1.HasKey("StatementId");

                            b1.ToTable("Statements");

                            b1.WithOwner()
                                .HasForeignKey("StatementId");
                        });

                    b.Navigation("BeginningBalance");
                });

            // Account cascades to its fetch profile. Together with the unique index on AccountId,
            // this keeps at most one profile per account and none once the account is gone.
            modelBuilder.Entity("RenlaRa.Domain.Statements.StatementFetchProfile", b =>
                {
                    b.HasOne("RenlaRa.Domain.Accounts.Account", null)
                        .WithMany()
                        .HasForeignKey("AccountId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // A cascade from Statement to its Lines collection.
            modelBuilder.Entity("RenlaRa.Domain.Statements.StatementLine", b =>
                {
                    b.HasOne("RenlaRa.Domain.Statements.Statement", null)
                        .WithMany("Lines")
                        .HasForeignKey("StatementId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Deleting an Account deletes its detected subscriptions.
            modelBuilder.Entity("RenlaRa.Domain.Subscriptions.DetectedSubscription", b =>
                {
                    b.HasOne("RenlaRa.Domain.Accounts.Account", null)
                        .WithMany()
                        .HasForeignKey("AccountId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Deleting a RecategorizationRun deletes its snapshots. The run has no collection of
            // them.
            modelBuilder.Entity("RenlaRa.Domain.Transactions.RecategorizationSnapshot", b =>
                {
                    b.HasOne("RenlaRa.Domain.Transactions.RecategorizationRun", null)
                        .WithMany()
                        .HasForeignKey("RunId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Deleting an Account deletes its transactions, and the TransactionSplit block below
            // carries that on to their splits. Tag links, transfer links, reconciliations and
            // other rows that only store a transaction id are not part of this chain.
            modelBuilder.Entity("RenlaRa.Domain.Transactions.Transaction", b =>
                {
                    b.HasOne("RenlaRa.Domain.Accounts.Account", null)
                        .WithMany()
                        .HasForeignKey("AccountId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Three optional owned Money values in Transactions: Commission and
                    // OriginalAmount at scale 2, and PricePerShare at scale 8.
                    b.OwnsOne("RenlaRa.Domain.Common.Money", "Commission", b1 =>
                        {
                            b1.Property<Guid>("TransactionId")
                                .HasColumnType("TEXT");

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("TEXT")
                                .HasColumnName("Commission");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("CommissionCurrency");

                            b1.HasKey("TransactionId");

                            b1.ToTable("Transactions");

                            b1.WithOwner()
                                .HasForeignKey("TransactionId");
                        });

                    b.OwnsOne("RenlaRa.Domain.Common.Money", "OriginalAmount", b1 =>
                        {
                            b1.Property<Guid>("TransactionId")
                                .HasColumnType("TEXT");

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("TEXT")
                                .HasColumnName("OriginalAmount");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("OriginalAmountCurrency");

                            b1.HasKey("TransactionId");

                            b1.ToTable("Transactions");

                            b1.WithOwner()
                                .HasForeignKey("TransactionId");
                        });

                    b.OwnsOne("RenlaRa.Domain.Common.Money", "PricePerShare", b1 =>
                        {
                            b1.Property<Guid>("TransactionId")
                                .HasColumnType("TEXT");

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 8)
                                .HasColumnType("TEXT")
                                .HasColumnName("PricePerShare");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("TEXT")
                                .HasColumnName("PricePerShareCurrency");

                            b1.HasKey("TransactionId");

                            b1.ToTable("Transactions");

                            b1.WithOwner()
                                .HasForeignKey("TransactionId");
                        });

                    b.Navigation("Commission");

                    b.Navigation("OriginalAmount");

                    b.Navigation("PricePerShare");
                });

            // Splits cascade from Transaction through the Splits collection, and CategoryId on the
            // split stays a loose Guid.
            modelBuilder.Entity("RenlaRa.Domain.Transactions.TransactionSplit", b =>
                {
                    b.HasOne("RenlaRa.Domain.Transactions.Transaction", null)
                        .WithMany("Splits")
                        .HasForeignKey("TransactionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Vendor owns the same Address type as Customer, mapped into Vendors with an Address
            // prefix. It is optional, so a vendor may have no address.
            modelBuilder.Entity("RenlaRa.Domain.Vendors.Vendor", b =>
                {
                    b.OwnsOne("RenlaRa.Domain.Customers.Address", "Address", b1 =>
                        {
                            b1.Property<Guid>("VendorId")
                                .HasColumnType("TEXT");

                            b1.Property<string>("City")
                                .IsRequired()
                                .HasMaxLength(100)
                                .HasColumnType("TEXT")
                                .HasColumnName("AddressCity");

                            b1.Property<string>("Country")
                                .IsRequired()
                                .HasMaxLength(50)
                                .HasColumnType("TEXT")
                                .HasColumnName("AddressCountry");

                            b1.Property<string>("Line1")
                                .IsRequired()
                                .HasMaxLength(200)
                                .HasColumnType("TEXT")
                                .HasColumnName("AddressLine1");

                            b1.Property<string>("Line2")
                                .HasMaxLength(200)
                                .HasColumnType("TEXT")
                                .HasColumnName("AddressLine2");

                            b1.Property<string>("PostalCode")
                                .IsRequired()
                                .HasMaxLength(20)
                                .HasColumnType("TEXT")
                                .HasColumnName("AddressPostalCode");

                            b1.Property<string>("State")
                                .IsRequired()
                                .HasMaxLength(50)
                                .HasColumnType("TEXT")
                                .HasColumnName("AddressState");

                            b1.HasKey("VendorId");

                            b1.ToTable("Vendors");

                            b1.WithOwner()
                                .HasForeignKey("VendorId");
                        });

                    b.Navigation("Address");
                });

            // Third pass. Each remaining block only registers a collection navigation that a
            // WithMany call above already created, such as ChargeOrders here. These blocks come
            // after the relationship blocks that define those navigations.
            modelBuilder.Entity("RenlaRa.Domain.Amazon.AmazonCharge", b =>
                {
                    b.Navigation("ChargeOrders");
                });

            modelBuilder.Entity("RenlaRa.Domain.Amazon.AmazonInvoice", b =>
                {
                    b.Navigation("Items");
                });

            modelBuilder.Entity("RenlaRa.Domain.Amazon.AmazonOrder", b =>
                {
                    b.Navigation("Items");
                });

            modelBuilder.Entity("RenlaRa.Domain.Attachments.Attachment", b =>
                {
                    b.Navigation("Links");
                });

            modelBuilder.Entity("RenlaRa.Domain.Banking.BankConnection", b =>
                {
                    b.Navigation("LinkedAccounts");
                });

            modelBuilder.Entity("RenlaRa.Domain.Billing.BillReminder", b =>
                {
                    b.Navigation("Payments");
                });

            modelBuilder.Entity("RenlaRa.Domain.Budgeting.Budget", b =>
                {
                    b.Navigation("Categories");
                });

            modelBuilder.Entity("RenlaRa.Domain.Categorization.PayeeMaster", b =>
                {
                    b.Navigation("Patterns");
                });

            modelBuilder.Entity("RenlaRa.Domain.Chat.ChatSession", b =>
                {
                    b.Navigation("Messages");
                });

            modelBuilder.Entity("RenlaRa.Domain.Investments.BrokerConnection", b =>
                {
                    b.Navigation("LinkedAccounts");
                });

            modelBuilder.Entity("RenlaRa.Domain.Investments.Security", b =>
                {
                    b.Navigation("PriceHistoryEntries");
                });

            // Invoice has two collections, LineItems and Payments. InvoiceActivity has no
            // collection on Invoice, so it is absent here.
            modelBuilder.Entity("RenlaRa.Domain.Invoicing.Invoice", b =>
                {
                    b.Navigation("LineItems");

                    b.Navigation("Payments");
                });

            modelBuilder.Entity("RenlaRa.Domain.Invoicing.RecurringInvoice", b =>
                {
                    b.Navigation("TemplateLineItems");
                });

            modelBuilder.Entity("RenlaRa.Domain.Marketplace.Settlement", b =>
                {
                    b.Navigation("Lines");
                });

            modelBuilder.Entity("RenlaRa.Domain.StatementExtractor.StatementParser", b =>
                {
                    b.Navigation("Versions");
                });

            modelBuilder.Entity("RenlaRa.Domain.Statements.Statement", b =>
                {
                    b.Navigation("Lines");
                });

            modelBuilder.Entity("RenlaRa.Domain.Transactions.Transaction", b =>
                {
                    b.Navigation("Splits");
                });
#pragma warning restore 612, 618
        }
    }
}
