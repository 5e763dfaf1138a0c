/*
 * Describes the whole EF Core model of RenlaRaDbContext in PostgreSQL terms through Npgsql. For
 * each entity it records the columns with their store types, lengths, precisions and defaults,
 * plus the key, indexes and table, and then the owned values, foreign keys with their delete
 * rules, and collection navigations. BuildModel hands the framework's ModelBuilder to the static
 * Build, which is the one place this model is written, so other code can build the same model on a
 * builder of its own. Build makes three passes over one ModelBuilder: columns, keys and indexes
 * per entity; then, reopening entities by name, owned values and relationships; last, the
 * principal-side collection navigations. Entity types are named by strings rather than by CLR
 * types.
 */
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using RenlaRa.Infrastructure.Data;

#nullable disable

namespace RenlaRa.Infrastructure.Data.PostgreSql.Migrations
{
    // The model as the last migration leaves it. Migrations whose own operations need a model (the
    // SQLite table rebuilds) build theirs from it.
    [DbContext(typeof(RenlaRaDbContext))]
    partial class RenlaRaDbContextModelSnapshot
    {
        /// <summary>
        /// EF Core calls this override to get the snapshot's model. It adds nothing itself, so
        /// whatever Build writes reaches both this path and any direct caller of Build.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder) => Build(modelBuilder);

        /// <summary>
        /// Static and internal, so code in this assembly can apply exactly the same configuration
        /// to a ModelBuilder it created, without a snapshot instance. It keeps no state of its own.
        /// Each call writes only into the builder it is handed, so a fresh builder comes out
        /// holding this model and nothing more.
        /// </summary>
        internal static void Build(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // MaxIdentifierLength 63 is PostgreSQL's limit on identifier length. EF shortens the
            // names it derives itself, such as index and key constraint names, so they fit under
            // it. ProductVersion is a plain annotation holding a version string and plays no part
            // in how any table or column is mapped.
            modelBuilder
                .HasAnnotation("ProductVersion", "10.0.15")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            // Sets identity columns (GENERATED BY DEFAULT AS IDENTITY) as the value-generation
            // strategy for integer keys that are generated on add. In this model only
            // SharedSetting's int Id qualifies. Every other key is a uuid, the FileContents text
            // hash, or a composite of uuids, and none of them is marked ValueGeneratedOnAdd.
            NpgsqlModelBuilderExtensions.UseIdentityByDefaultColumns(modelBuilder);

            // Settings row for the AI features: switches, provider key strings, a model path and
            // tuning numbers. Only the Id key is declared, so nothing in the schema holds the
            // table to a single row. No column here has a database default, so every INSERT writes
            // each value from the entity as it stands.
            modelBuilder.Entity("RenlaRa.Domain.AI.AISettings", b =>
                {
                    // The uuid key has no ValueGeneratedOnAdd, so neither EF nor PostgreSQL fills
                    // it. A new row must already carry its Guid. Two rows both left at the empty
                    // Guid would collide on the primary key, and the second insert would fail.
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<bool>("AllowAIToCreateCategories")
                        .HasColumnType("boolean");

                    // double precision is binary floating point, so a value such as 0.85 is stored
                    // as the nearest double rather than exactly. No range check exists, so values
                    // below 0 or above 1 are stored just as given.
                    b.Property<double>("AutoApplyConfidenceThreshold")
                        .HasColumnType("double precision");

                    b.Property<bool>("CategorizationEnabled")
                        .HasColumnType("boolean");

                    // The key and path columns are nullable varchar(1000). PostgreSQL rejects a
                    // longer string with a "value too long" error rather than cutting it, so one
                    // over-long value makes the whole SaveChanges fail.
                    b.Property<string>("ClaudeApiKey")
                        .HasMaxLength(1000)
                        .HasColumnType("character varying(1000)");

                    b.Property<bool>("ClaudeEnabled")
                        .HasColumnType("boolean");

                    // Plain integer with no default and no check constraint. Zero or a negative
                    // number is stored as given, and any limit on it belongs to the code that
                    // reads the value.
                    b.Property<int>("CloudProviderConcurrency")
                        .HasColumnType("integer");

                    // timestamp with time zone stores an absolute instant, which PostgreSQL keeps
                    // internally as UTC. Neither CreatedAt nor ModifiedAt has a database default
                    // in this model, so the entity has to carry both values when it is inserted.
                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("GeminiApiKey")
                        .HasMaxLength(1000)
                        .HasColumnType("character varying(1000)");

                    b.Property<bool>("GeminiEnabled")
                        .HasColumnType("boolean");

                    b.Property<bool>("LocalLlamaEnabled")
                        .HasColumnType("boolean");

                    b.Property<string>("LocalLlamaModelPath")
                        .HasMaxLength(1000)
                        .HasColumnType("character varying(1000)");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("OpenAIApiKey")
                        .HasMaxLength(1000)
                        .HasColumnType("character varying(1000)");

                    b.Property<bool>("OpenAIEnabled")
                        .HasColumnType("boolean");

                    b.Property<bool>("PdfExtractionServiceEnabled")
                        .HasColumnType("boolean");

                    b.Property<bool>("PdfTemplatesEnabled")
                        .HasColumnType("boolean");

                    b.Property<bool>("PreferCloudOverLocalLLM")
                        .HasColumnType("boolean");

                    b.Property<bool>("UseParallelCloudProcessing")
                        .HasColumnType("boolean");

                    b.Property<bool>("UseSimplePdfExtraction")
                        .HasColumnType("boolean");

                    // Version here is an ordinary integer, not a concurrency token. EF neither
                    // checks nor changes it on update, unlike the entities further down whose
                    // Version is marked IsConcurrencyToken.
                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    b.Property<bool>("XGBoostServiceEnabled")
                        .HasColumnType("boolean");

                    // Single-column primary key on Id, which gives PostgreSQL a unique index on
                    // it. The same HasKey pattern recurs for nearly every entity below.
                    b.HasKey("Id");

                    // The null schema argument leaves the table in the connection's default
                    // schema. Npgsql quotes table and column names, so in raw SQL the mixed case
                    // of AISettings has to be written exactly.
                    b.ToTable("AISettings", (string)null);
                });

            // One row per recorded AI call, with provider, model, token counts and an estimated
            // cost. InputTokens, OutputTokens and TotalTokens are three independent integer
            // columns, so the schema does not tie TotalTokens to the sum of the other two.
            modelBuilder.Entity("RenlaRa.Domain.AI.AIUsageRecord", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    // numeric(18,6) keeps up to 12 digits before the point and 6 after. PostgreSQL
                    // rounds extra places half away from zero, so 0.0000125 is stored as 0.000013.
                    // A value of 10^12 or more is rejected with a numeric overflow error.
                    b.Property<decimal>("EstimatedCostUsd")
                        .HasPrecision(18, 6)
                        .HasColumnType("numeric(18,6)");

                    // Stored as an integer code. Rows keep the number they were written with, so
                    // changing what a given number means would also change the meaning of every
                    // existing row.
                    b.Property<int>("Feature")
                        .HasColumnType("integer");

                    b.Property<int>("InputTokens")
                        .HasColumnType("integer");

                    // IsRequired makes ModelName NOT NULL, so saving a record without it fails
                    // with a not-null violation from PostgreSQL. HasMaxLength(200) and the
                    // varchar(200) type together cap its length in both the model and the
                    // database.
                    b.Property<string>("ModelName")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("OccurredAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int>("OutputTokens")
                        .HasColumnType("integer");

                    b.Property<string>("ProviderName")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<int>("TotalTokens")
                        .HasColumnType("integer");

                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    // Non-unique index on OccurredAt. It serves range filters and ordering by the
                    // time of the call, and leaves out the other timestamps on the row.
                    b.HasIndex("OccurredAt");

                    b.ToTable("AIUsageRecords", (string)null);
                });

            // Scalar columns, two Money complex values and the indexes of an account. Its owned
            // AccountNumber and Institution values are added further down, where the same entity
            // name is opened again. BankConnectionId, BusinessId and GroupId are nullable uuids
            // with no relationship declared, so the database does not check that they point at
            // existing rows.
            modelBuilder.Entity("RenlaRa.Domain.Accounts.Account", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<int>("AccountType")
                        .HasColumnType("integer");

                    b.Property<string>("AccountUrl")
                        .HasMaxLength(2000)
                        .HasColumnType("character varying(2000)");

                    b.Property<Guid?>("BankConnectionId")
                        .HasColumnType("uuid");

                    b.Property<Guid?>("BusinessId")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    // At most three characters and NOT NULL. A code like USD fits exactly, while a
                    // four-character string fails on save. This column is separate from the
                    // currency columns of CurrentBalance and OpeningBalance below, and nothing in
                    // the schema makes them agree.
                    b.Property<string>("Currency")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("character varying(3)");

                    b.Property<int>("DisplayOrder")
                        .HasColumnType("integer");

                    b.Property<int>("FinancialClass")
                        .HasColumnType("integer");

                    b.Property<Guid?>("GroupId")
                        .HasColumnType("uuid");

                    // Plain boolean with no database default, so whatever the entity holds at
                    // insert, true or false, is written as is.
                    b.Property<bool>("IncludeInNetWorth")
                        .HasColumnType("boolean");

                    b.Property<string>("LastStatementFileName")
                        .HasMaxLength(260)
                        .HasColumnType("character varying(260)");

                    // Nullable timestamp: a null means no value has been recorded, which is
                    // different from any particular instant.
                    b.Property<DateTime?>("LastSyncDate")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<bool>("NegateStatementAmounts")
                        .HasColumnType("boolean");

                    b.Property<string>("Notes")
                        .HasMaxLength(4000)
                        .HasColumnType("character varying(4000)");

                    // date holds a calendar day with no time and no zone, so no time-zone
                    // conversion can shift it onto another day. The timestamp with time zone
                    // columns, by contrast, are instants.
                    b.Property<DateOnly>("OpeningDate")
                        .HasColumnType("date");

                    // text has no length limit, unlike the varchar columns around it, so a string
                    // of any length is accepted. Both this column and UserNameEncrypted are
                    // nullable.
                    b.Property<string>("PasswordEncrypted")
                        .HasColumnType("text");

                    b.Property<bool>("ShowInBanking")
                        .HasColumnType("boolean");

                    b.Property<string>("StatementDownloadFolder")
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<int>("Status")
                        .HasColumnType("integer");

                    // The name says JSON but the type is text. PostgreSQL stores any string here
                    // and never checks that it parses, so reading it back as JSON is left entirely
                    // to the code.
                    b.Property<string>("TypeSpecificDataJson")
                        .HasColumnType("text");

                    b.Property<int>("UsageType")
                        .HasColumnType("integer");

                    b.Property<string>("UserNameEncrypted")
                        .HasColumnType("text");

                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    // A complex property keeps the Money value's fields as columns of the Accounts
                    // row itself; no separate table or key is involved. Dictionary<string, object>
                    // makes it a property bag, so this model needs no Money class, and the third
                    // argument names the complex type. Amount lands in the CurrentBalance column
                    // and Currency in CurrentBalanceCurrency.
                    b.ComplexProperty(typeof(Dictionary<string, object>), "CurrentBalance", "RenlaRa.Domain.Accounts.Account.CurrentBalance#Money", b1 =>
                        {
                            // IsRequired means the Money value itself can never be null. Its
                            // amount and currency columns are both NOT NULL.
                            b1.IsRequired();

                            // numeric(18,2) allows 16 digits before the point and 2 after.
                            // PostgreSQL rounds extra fractional digits half away from zero, so
                            // 10.005 becomes 10.01 and 10.004 becomes 10.00. A value of 10^16 or
                            // more is rejected with an overflow error.
                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("numeric(18,2)")
                                .HasColumnName("CurrentBalance");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("CurrentBalanceCurrency");
                        });

                    // Same shape as CurrentBalance, mapped to OpeningBalance and
                    // OpeningBalanceCurrency. Each Money value carries its own currency column,
                    // and nothing in the schema makes the two equal to each other or to the
                    // account's Currency.
                    b.ComplexProperty(typeof(Dictionary<string, object>), "OpeningBalance", "RenlaRa.Domain.Accounts.Account.OpeningBalance#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("numeric(18,2)")
                                .HasColumnName("OpeningBalance");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("OpeningBalanceCurrency");
                        });

                    b.HasKey("Id");

                    // The indexes on Name and Status are not unique, so two accounts may share a
                    // name. Each index only speeds lookups or filters on its own column.
                    b.HasIndex("Name");

                    b.HasIndex("Status");

                    b.ToTable("Accounts", (string)null);
                });

            // One captured invoice page per row, possibly matched to a transaction.
            // MatchedTransactionId has no relationship declared, so it is an unchecked uuid.
            // MatchConfidence, MatchNotes and MatchedAt are nullable, so an unmatched capture can
            // leave all of them empty.
            modelBuilder.Entity("RenlaRa.Domain.Amazon.AmazonCapture", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    // Two decimal places at most, with the usual numeric rounding: 19.999 is
                    // stored as 20.00.
                    b.Property<decimal>("AmountCharged")
                        .HasPrecision(18, 2)
                        .HasColumnType("numeric(18,2)");

                    b.Property<string>("CaptureSignature")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<DateTime>("CapturedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("CardLast4")
                        .HasMaxLength(4)
                        .HasColumnType("character varying(4)");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    // Required and limited to 64 characters, the same width as the Sha256 key of
                    // FileContents and the other hash columns in this model. A longer value fails
                    // on save. The column is not indexed.
                    b.Property<string>("HtmlContentHash")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)");

                    b.Property<DateOnly>("InvoiceDate")
                        .HasColumnType("date");

                    b.Property<int?>("MatchConfidence")
                        .HasColumnType("integer");

                    b.Property<string>("MatchNotes")
                        .HasMaxLength(1000)
                        .HasColumnType("character varying(1000)");

                    b.Property<DateTime?>("MatchedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("MatchedTransactionId")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("OrderId")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<string>("ShipmentId")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<int>("Status")
                        .HasColumnType("integer");

                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    // Unique index: a second capture with the same CaptureSignature is rejected
                    // with a unique-constraint violation, so the same capture cannot be stored
                    // twice. PostgreSQL compares varchar exactly, so signatures that differ only
                    // in letter case count as different.
                    b.HasIndex("CaptureSignature")
                        .IsUnique();

                    // OrderId is indexed but not unique, so several captures may carry the same
                    // order id.
                    b.HasIndex("OrderId");

                    b.ToTable("AmazonCaptures", (string)null);
                });

            // A charge row that reaches orders through the AmazonChargeOrders join table rather
            // than through a column of its own. Its ChargeOrders collection is declared in the
            // relationship section further down.
            modelBuilder.Entity("RenlaRa.Domain.Amazon.AmazonCharge", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<string>("CardLast4")
                        .HasMaxLength(4)
                        .HasColumnType("character varying(4)");

                    b.Property<decimal>("ChargeAmount")
                        .HasPrecision(18, 2)
                        .HasColumnType("numeric(18,2)");

                    b.Property<DateOnly>("ChargeDate")
                        .HasColumnType("date");

                    // Required but, unlike AmazonCapture's signature, not unique. The index on it
                    // only speeds lookups, so the same identifier may appear on several charge
                    // rows.
                    b.Property<string>("ChargeIdentifier")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    // Nullable here, whereas the currency columns inside Money values are NOT
                    // NULL. A charge can therefore be stored without any currency code.
                    b.Property<string>("Currency")
                        .HasMaxLength(3)
                        .HasColumnType("character varying(3)");

                    b.Property<DateTime>("ImportedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int?>("MatchConfidence")
                        .HasColumnType("integer");

                    b.Property<DateTime?>("MatchedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("MatchedTransactionId")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("PaymentMethod")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("TransactionType")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    b.HasIndex("ChargeIdentifier");

                    // MatchedTransactionId is indexed for lookups, but it is not a foreign key, so
                    // a charge keeps the id even after that transaction is gone.
                    b.HasIndex("MatchedTransactionId");

                    b.ToTable("AmazonCharges", (string)null);
                });

            // Join table between AmazonCharges and AmazonOrders that holds only the two ids. The
            // composite key (ChargeId, OrderId) stops the same pair being linked twice, while one
            // charge may link many orders and one order many charges.
            modelBuilder.Entity("RenlaRa.Domain.Amazon.AmazonChargeOrder", b =>
                {
                    // These columns are uuids, so OrderId here refers to an AmazonOrder's Id, not
                    // to the varchar OrderId text that the order rows also carry.
                    b.Property<Guid>("ChargeId")
                        .HasColumnType("uuid");

                    b.Property<Guid>("OrderId")
                        .HasColumnType("uuid");

                    b.HasKey("ChargeId", "OrderId");

                    // The primary key's index leads with ChargeId, so it cannot serve lookups by
                    // OrderId alone. This separate index covers finding every charge linked to one
                    // order.
                    b.HasIndex("OrderId");

                    b.ToTable("AmazonChargeOrders", (string)null);
                });

            // Parsed invoice belonging to one AmazonCapture through the required CaptureId, which
            // the relationship section turns into a cascading foreign key. OrderId here is the
            // order's text id, not the uuid used by AmazonChargeOrders.
            modelBuilder.Entity("RenlaRa.Domain.Amazon.AmazonInvoice", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<Guid>("CaptureId")
                        .HasColumnType("uuid");

                    b.Property<string>("CardLast4")
                        .HasMaxLength(4)
                        .HasColumnType("character varying(4)");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateOnly>("InvoiceDate")
                        .HasColumnType("date");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateOnly>("OrderDate")
                        .HasColumnType("date");

                    b.Property<string>("OrderId")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<string>("ShipmentId")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("ShippingAddress")
                        .HasMaxLength(1000)
                        .HasColumnType("character varying(1000)");

                    // ShippingCost, Subtotal, Tax and TotalCharged are stored side by side with no
                    // check linking them. The database accepts a TotalCharged that differs from
                    // the sum of the other three.
                    b.Property<decimal>("ShippingCost")
                        .HasPrecision(18, 2)
                        .HasColumnType("numeric(18,2)");

                    b.Property<decimal>("Subtotal")
                        .HasPrecision(18, 2)
                        .HasColumnType("numeric(18,2)");

                    b.Property<decimal>("Tax")
                        .HasPrecision(18, 2)
                        .HasColumnType("numeric(18,2)");

                    b.Property<decimal>("TotalCharged")
                        .HasPrecision(18, 2)
                        .HasColumnType("numeric(18,2)");

                    b.HasKey("Id");

                    // Indexes on CaptureId and OrderId. The one on CaptureId also backs the
                    // cascading foreign key, so deleting a capture can find its invoices without a
                    // full scan.
                    b.HasIndex("CaptureId");

                    b.HasIndex("OrderId");

                    b.ToTable("AmazonInvoices", (string)null);
                });

            // Line of an AmazonInvoice, removed with it through the cascading InvoiceId key below.
            // Quantity, UnitPrice and TotalPrice are all stored, and the schema does not require 3
            // × 4.99 to equal a TotalPrice of 14.97.
            modelBuilder.Entity("RenlaRa.Domain.Amazon.AmazonInvoiceItem", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<string>("ASIN")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(1000)
                        .HasColumnType("character varying(1000)");

                    b.Property<Guid>("InvoiceId")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int>("Quantity")
                        .HasColumnType("integer");

                    b.Property<string>("SellerName")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    // SuggestedCategoryId is a nullable uuid without a foreign key, so deleting a
                    // category leaves this id in place.
                    b.Property<Guid?>("SuggestedCategoryId")
                        .HasColumnType("uuid");

                    b.Property<decimal>("TotalPrice")
                        .HasPrecision(18, 2)
                        .HasColumnType("numeric(18,2)");

                    b.Property<decimal>("UnitPrice")
                        .HasPrecision(18, 2)
                        .HasColumnType("numeric(18,2)");

                    b.HasKey("Id");

                    b.HasIndex("InvoiceId");

                    b.ToTable("AmazonInvoiceItems", (string)null);
                });

            // Imported order row. OrderSignature is unique while OrderId is not, so one order id
            // can appear on several rows as long as their signatures differ. ShipmentId is
            // required here, unlike on captures and invoices, where it is nullable.
            modelBuilder.Entity("RenlaRa.Domain.Amazon.AmazonOrder", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<string>("CardLast4")
                        .HasMaxLength(4)
                        .HasColumnType("character varying(4)");

                    b.Property<Guid?>("CategoryId")
                        .HasColumnType("uuid");

                    b.Property<string>("CategoryPath")
                        .HasMaxLength(1000)
                        .HasColumnType("character varying(1000)");

                    b.Property<string>("ChargeIdentifier")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("CostCenter")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<decimal>("GrandTotal")
                        .HasPrecision(18, 2)
                        .HasColumnType("numeric(18,2)");

                    b.Property<DateTime>("ImportedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int?>("MatchConfidence")
                        .HasColumnType("integer");

                    b.Property<string>("MatchNotes")
                        .HasMaxLength(1000)
                        .HasColumnType("character varying(1000)");

                    // MatchStatus and Status are two separate integer codes on the same row. Both
                    // are written without defaults, so each insert sets them explicitly.
                    b.Property<int>("MatchStatus")
                        .HasColumnType("integer");

                    b.Property<DateTime?>("MatchedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("MatchedTransactionId")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateOnly>("OrderDate")
                        .HasColumnType("date");

                    b.Property<string>("OrderId")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<string>("OrderSignature")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<decimal>("PaymentAmount")
                        .HasPrecision(18, 2)
                        .HasColumnType("numeric(18,2)");

                    b.Property<string>("PaymentMethod")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("PurchaseOrderNumber")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    // ShipDate is a non-nullable date, so every order row has to carry one. No
                    // null is available to mean "not shipped".
                    b.Property<DateOnly>("ShipDate")
                        .HasColumnType("date");

                    b.Property<string>("ShipTo")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("ShipmentId")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("ShippingAddress")
                        .HasMaxLength(1000)
                        .HasColumnType("character varying(1000)");

                    // ShippingCategoryId and CategoryId are nullable uuids with no foreign key, so
                    // the database does not check them against Categories.
                    b.Property<Guid?>("ShippingCategoryId")
                        .HasColumnType("uuid");

                    b.Property<decimal>("ShippingTotal")
                        .HasPrecision(18, 2)
                        .HasColumnType("numeric(18,2)");

                    b.Property<int>("Status")
                        .HasColumnType("integer");

                    b.Property<decimal>("SubTotal")
                        .HasPrecision(18, 2)
                        .HasColumnType("numeric(18,2)");

                    b.Property<decimal>("TaxTotal")
                        .HasPrecision(18, 2)
                        .HasColumnType("numeric(18,2)");

                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    b.HasIndex("MatchedTransactionId");

                    b.HasIndex("OrderId");

                    // Unique: storing a row whose signature is already present fails on
                    // SaveChanges with a unique violation. An importer that re-reads the same data
                    // meets this error unless it skips signatures already stored.
                    b.HasIndex("OrderSignature")
                        .IsUnique();

                    b.ToTable("AmazonOrders", (string)null);
                });

            // Item of an AmazonOrder, deleted with it through the cascading OrderId key below.
            // CategoryId is a nullable uuid without a foreign key. CategoryAutoAssigned is a plain
            // flag stored next to it.
            modelBuilder.Entity("RenlaRa.Domain.Amazon.AmazonOrderItem", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<string>("ASIN")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<string>("AmazonCategory")
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<bool>("CategoryAutoAssigned")
                        .HasColumnType("boolean");

                    b.Property<Guid?>("CategoryId")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    // ItemTotal, Tax and UnitPrice are independent numeric(18,2) columns. The
                    // schema does not derive one from the others or from Quantity.
                    b.Property<decimal>("ItemTotal")
                        .HasPrecision(18, 2)
                        .HasColumnType("numeric(18,2)");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("OrderId")
                        .HasColumnType("uuid");

                    b.Property<string>("ProductTitle")
                        .IsRequired()
                        .HasMaxLength(1000)
                        .HasColumnType("character varying(1000)");

                    b.Property<int>("Quantity")
                        .HasColumnType("integer");

                    b.Property<string>("Seller")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<decimal>("Tax")
                        .HasPrecision(18, 2)
                        .HasColumnType("numeric(18,2)");

                    b.Property<decimal>("UnitPrice")
                        .HasPrecision(18, 2)
                        .HasColumnType("numeric(18,2)");

                    b.HasKey("Id");

                    b.HasIndex("OrderId");

                    b.ToTable("AmazonOrderItems", (string)null);
                });

            // Metadata for a stored file. The bytes sit elsewhere, found through StoragePath and,
            // by the same 64-character width, ContentHash. IsDeleted and DeletedAt are ordinary
            // columns, so flagging a row is an update. A real DELETE removes the row and, through
            // the cascade below, its links.
            modelBuilder.Entity("RenlaRa.Domain.Attachments.Attachment", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<string>("ContentHash")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime?>("DeletedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Description")
                        .HasMaxLength(2000)
                        .HasColumnType("character varying(2000)");

                    b.Property<string>("FileExtension")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<string>("FileName")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    // bigint holds file sizes past 2,147,483,647 bytes, the largest value an
                    // integer column could take.
                    b.Property<long>("FileSize")
                        .HasColumnType("bigint");

                    b.Property<bool>("IsDeleted")
                        .HasColumnType("boolean");

                    b.Property<string>("MimeType")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("character varying(255)");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime?>("OcrProcessedAt")
                        .HasColumnType("timestamp with time zone");

                    // OcrText is unbounded text and nullable, as is OcrProcessedAt, so a file
                    // without recognized text simply leaves both empty.
                    b.Property<string>("OcrText")
                        .HasColumnType("text");

                    b.Property<int>("SourceType")
                        .HasColumnType("integer");

                    b.Property<string>("StoragePath")
                        .IsRequired()
                        .HasMaxLength(1000)
                        .HasColumnType("character varying(1000)");

                    b.Property<string>("ThumbnailContentHash")
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)");

                    b.Property<string>("ThumbnailPath")
                        .HasMaxLength(1000)
                        .HasColumnType("character varying(1000)");

                    b.Property<DateTime>("UploadedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Url")
                        .HasMaxLength(2000)
                        .HasColumnType("character varying(2000)");

                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    // ContentHash is indexed but not unique, so two attachment rows may point at
                    // identical content. IsDeleted gets its own index for queries that filter on
                    // it.
                    b.HasIndex("ContentHash");

                    b.HasIndex("IsDeleted");

                    b.ToTable("Attachments", (string)null);
                });

            // Ties an attachment to another entity named by the integer EntityType and the
            // EntityId uuid. Only AttachmentId is a foreign key. EntityId has no relationship, so
            // a link row stays when the entity it names is deleted.
            modelBuilder.Entity("RenlaRa.Domain.Attachments.AttachmentLink", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<Guid>("AttachmentId")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int>("DisplayOrder")
                        .HasColumnType("integer");

                    b.Property<Guid>("EntityId")
                        .HasColumnType("uuid");

                    b.Property<int>("EntityType")
                        .HasColumnType("integer");

                    b.Property<int>("LinkType")
                        .HasColumnType("integer");

                    b.Property<DateTime>("LinkedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Notes")
                        .HasMaxLength(2000)
                        .HasColumnType("character varying(2000)");

                    b.HasKey("Id");

                    b.HasIndex("AttachmentId");

                    // The composite (EntityType, EntityId) index serves finding every attachment
                    // of one entity. Because EntityType comes first, it also serves filters on
                    // EntityType alone.
                    b.HasIndex("EntityType", "EntityId");

                    b.ToTable("AttachmentLinks", (string)null);
                });

            // One connection to a bank data provider. Its LinkedAccounts are attached below with
            // cascade delete, so deleting a connection removes its linked bank accounts and,
            // through them, their pending bank transactions.
            modelBuilder.Entity("RenlaRa.Domain.Banking.BankConnection", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    // Required and limited to 2000 characters. A token string longer than that
                    // makes SaveChanges fail rather than being cut.
                    b.Property<string>("AccessTokenEncrypted")
                        .IsRequired()
                        .HasMaxLength(2000)
                        .HasColumnType("character varying(2000)");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("InstitutionDomain")
                        .HasMaxLength(255)
                        .HasColumnType("character varying(255)");

                    b.Property<string>("InstitutionId")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("InstitutionName")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<DateTime?>("LastAttemptedSync")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("LastError")
                        .HasMaxLength(2000)
                        .HasColumnType("character varying(2000)");

                    b.Property<DateTime?>("LastSuccessfulSync")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int>("Provider")
                        .HasColumnType("integer");

                    b.Property<int>("Status")
                        .HasColumnType("integer");

                    // Nullable timestamps: LastAttemptedSync, LastSuccessfulSync and
                    // TokenExpirationDate may each be empty independently of the others.
                    b.Property<DateTime?>("TokenExpirationDate")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("UserId")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    b.ToTable("BankConnections", (string)null);
                });

            // Account as seen through a bank connection. ConnectionId is a required cascading
            // foreign key, while InternalAccountId is a nullable uuid without one, indexed for
            // lookups.
            modelBuilder.Entity("RenlaRa.Domain.Banking.LinkedBankAccount", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<string>("AccountType")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    // Both balance columns are nullable numeric(18,2), so a missing balance is
                    // stored as null rather than as 0.00.
                    b.Property<decimal?>("AvailableBalance")
                        .HasPrecision(18, 2)
                        .HasColumnType("numeric(18,2)");

                    b.Property<Guid>("ConnectionId")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("CurrencyCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("character varying(3)");

                    b.Property<decimal?>("CurrentBalance")
                        .HasPrecision(18, 2)
                        .HasColumnType("numeric(18,2)");

                    b.Property<string>("ExternalAccountId")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<Guid?>("InternalAccountId")
                        .HasColumnType("uuid");

                    b.Property<bool>("IsEnabled")
                        .HasColumnType("boolean");

                    b.Property<DateTime?>("LastSyncDate")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Mask")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("Subtype")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<string>("SyncCursor")
                        .HasMaxLength(2000)
                        .HasColumnType("character varying(2000)");

                    b.HasKey("Id");

                    b.HasIndex("InternalAccountId");

                    // The same external account id can be linked once per connection; the same id
                    // under two different connections is allowed. With ConnectionId leading, this
                    // index also serves lookups by connection alone.
                    b.HasIndex("ConnectionId", "ExternalAccountId")
                        .IsUnique();

                    b.ToTable("LinkedBankAccounts", (string)null);
                });

            // Staging row for a transaction fetched from a bank. CreatedTransactionId,
            // MatchedTransactionId, MatchedPayeeId and AssignedCategoryId are plain nullable
            // uuids, not foreign keys. LinkedAccountId is the only foreign key, while
            // InternalAccountId is required but unchecked.
            modelBuilder.Entity("RenlaRa.Domain.Banking.PendingBankTransaction", b =>
                {
                    // The explicit column name equals the property name. It pins the column to Id
                    // regardless of any naming convention applied to the model.
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid")
                        .HasColumnName("Id");

                    b.Property<decimal>("Amount")
                        .HasPrecision(18, 2)
                        .HasColumnType("numeric(18,2)");

                    b.Property<Guid?>("AssignedCategoryId")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("CreatedTransactionId")
                        .HasColumnType("uuid");

                    // Date here is timestamp with time zone, an instant. Transactions store their
                    // Date as a plain date, so converting between the two needs a time zone to
                    // decide the day.
                    b.Property<DateTime>("Date")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("ExternalTransactionId")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<DateTime>("ImportedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("InternalAccountId")
                        .HasColumnType("uuid");

                    // ValueGeneratedOnAdd with a database default: EF leaves the column out of the
                    // INSERT when the property still holds the CLR default false, and PostgreSQL's
                    // DEFAULT false fills it. A true value is sent as written.
                    b.Property<bool>("IsPending")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("boolean")
                        .HasDefaultValue(false);

                    b.Property<Guid>("LinkedAccountId")
                        .HasColumnType("uuid");

                    b.Property<int?>("MatchConfidencePercent")
                        .HasColumnType("integer");

                    b.Property<string>("MatchReason")
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<string>("MatchType")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<Guid?>("MatchedPayeeId")
                        .HasColumnType("uuid");

                    b.Property<Guid?>("MatchedTransactionId")
                        .HasColumnType("uuid");

                    b.Property<string>("Memo")
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<string>("MerchantName")
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("PayeeName")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<string>("PlaidCategory")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<DateTime?>("ProcessedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int>("Status")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    // Separate non-unique indexes on Date, InternalAccountId, LinkedAccountId and
                    // Status, each serving filters on one column.
                    b.HasIndex("Date");

                    b.HasIndex("InternalAccountId");

                    b.HasIndex("LinkedAccountId");

                    b.HasIndex("Status");

                    // Unique per linked account: external id "A1" arriving twice for the same
                    // LinkedAccountId is rejected on the second insert. The same "A1" under
                    // another linked account is accepted.
                    b.HasIndex("LinkedAccountId", "ExternalTransactionId")
                        .IsUnique();

                    b.ToTable("PendingBankTransactions", (string)null);
                });

            // Pairs an outgoing and an incoming transaction as one transfer. Both transaction ids
            // and both account ids are required uuids but not foreign keys, so deleting either
            // transaction leaves the link row behind.
            modelBuilder.Entity("RenlaRa.Domain.Banking.TransferLink", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    // Plain numeric with no precision or scale, so PostgreSQL stores the decimal
                    // exactly as sent: 12.345 stays 12.345. AmountDifference below is rounded to
                    // two places instead.
                    b.Property<decimal>("Amount")
                        .HasColumnType("numeric");

                    b.Property<decimal?>("AmountDifference")
                        .HasPrecision(18, 2)
                        .HasColumnType("numeric(18,2)");

                    b.Property<int?>("ConfidenceScore")
                        .HasColumnType("integer");

                    b.Property<DateTime?>("ConfirmedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    // DetectedAccountsPayload, MatchMethod and MatchReason are unbounded nullable
                    // text, with no length check at all.
                    b.Property<string>("DetectedAccountsPayload")
                        .HasColumnType("text");

                    b.Property<string>("IncomingAccountHint")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<Guid>("IncomingAccountId")
                        .HasColumnType("uuid");

                    b.Property<Guid>("IncomingTransactionId")
                        .HasColumnType("uuid");

                    b.Property<string>("MatchMethod")
                        .HasColumnType("text");

                    b.Property<string>("MatchReason")
                        .HasColumnType("text");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("OutgoingAccountHint")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<Guid>("OutgoingAccountId")
                        .HasColumnType("uuid");

                    b.Property<Guid>("OutgoingTransactionId")
                        .HasColumnType("uuid");

                    b.Property<int?>("TransactionDaysApart")
                        .HasColumnType("integer");

                    b.Property<int>("TransferStatus")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    // Indexes on both transaction ids serve finding the link from either side of
                    // the transfer. Neither is unique, so one transaction can appear in more than
                    // one link.
                    b.HasIndex("IncomingTransactionId");

                    b.HasIndex("OutgoingTransactionId");

                    b.ToTable("TransferLinks", (string)null);
                });

            // Learned transfer pattern between an outgoing and an incoming account. The
            // three-column index is not unique, so the same account pair and payee pattern can be
            // stored on several rows.
            modelBuilder.Entity("RenlaRa.Domain.Banking.TransferPattern", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<int>("Count")
                        .HasColumnType("integer");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int>("DateOffsetDays")
                        .HasColumnType("integer");

                    b.Property<Guid>("IncomingAccountId")
                        .HasColumnType("uuid");

                    b.Property<string>("IncomingPayeePattern")
                        .HasColumnType("text");

                    b.Property<Guid?>("IncomingTransactionIdSample")
                        .HasColumnType("uuid");

                    b.Property<bool>("IsActive")
                        .HasColumnType("boolean");

                    b.Property<DateTime?>("LastUsedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    // The only length-limited required text on the pattern. IncomingPayeePattern
                    // is unbounded nullable text.
                    b.Property<string>("NormalizedPayeePattern")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<Guid>("OutgoingAccountId")
                        .HasColumnType("uuid");

                    b.Property<Guid?>("OutgoingTransactionIdSample")
                        .HasColumnType("uuid");

                    b.HasKey("Id");

                    // Column order matters: the index serves filters on OutgoingAccountId, on
                    // OutgoingAccountId plus IncomingAccountId, or on all three columns, but not
                    // on IncomingAccountId alone.
                    b.HasIndex("OutgoingAccountId", "IncomingAccountId", "NormalizedPayeePattern");

                    b.ToTable("TransferPatterns", (string)null);
                });

            // A payment made against a BillReminder, deleted with it through the cascading
            // BillReminderId key. LinkedTransactionId is a nullable uuid with no foreign key.
            modelBuilder.Entity("RenlaRa.Domain.Billing.BillPayment", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<Guid>("BillReminderId")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    // DueDate and PaidDate are both required dates, so a payment row always
                    // carries both days.
                    b.Property<DateOnly>("DueDate")
                        .HasColumnType("date");

                    b.Property<Guid?>("LinkedTransactionId")
                        .HasColumnType("uuid");

                    b.Property<int>("Method")
                        .HasColumnType("integer");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Notes")
                        .HasMaxLength(2000)
                        .HasColumnType("character varying(2000)");

                    b.Property<DateOnly>("PaidDate")
                        .HasColumnType("date");

                    // Here the Money amount column is named Amount, the same as the field, with
                    // AmountCurrency beside it. The other Money values in this model use their own
                    // names or prefixes.
                    b.ComplexProperty(typeof(Dictionary<string, object>), "Amount", "RenlaRa.Domain.Billing.BillPayment.Amount#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("numeric(18,2)")
                                .HasColumnName("Amount");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("AmountCurrency");
                        });

                    b.HasKey("Id");

                    b.HasIndex("BillReminderId");

                    b.ToTable("BillPayments", (string)null);
                });

            // Definition of a recurring bill. Frequency and Interval are integers without defaults
            // or checks, so an Interval of 0 is stored as given. DayOfMonth and DayOfWeek are
            // nullable, so either can be left empty.
            modelBuilder.Entity("RenlaRa.Domain.Billing.BillReminder", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<bool>("AmountVaries")
                        .HasColumnType("boolean");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int?>("DayOfMonth")
                        .HasColumnType("integer");

                    b.Property<int?>("DayOfWeek")
                        .HasColumnType("integer");

                    b.Property<int>("Frequency")
                        .HasColumnType("integer");

                    b.Property<int>("Interval")
                        .HasColumnType("integer");

                    b.Property<bool>("IsActive")
                        .HasColumnType("boolean");

                    b.Property<bool>("IsAutoPay")
                        .HasColumnType("boolean");

                    b.Property<bool>("IsBusiness")
                        .HasColumnType("boolean");

                    // LastPaidDate is nullable, while NextDueDate is required and indexed below
                    // for queries by due date.
                    b.Property<DateOnly?>("LastPaidDate")
                        .HasColumnType("date");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateOnly>("NextDueDate")
                        .HasColumnType("date");

                    b.Property<string>("Notes")
                        .HasMaxLength(4000)
                        .HasColumnType("character varying(4000)");

                    b.Property<string>("Payee")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<string>("PaymentUrl")
                        .HasMaxLength(2000)
                        .HasColumnType("character varying(2000)");

                    b.Property<int>("ReminderDaysBefore")
                        .HasColumnType("integer");

                    b.Property<Guid?>("SuggestedAccountId")
                        .HasColumnType("uuid");

                    b.Property<Guid?>("SuggestedCategoryId")
                        .HasColumnType("uuid");

                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    // Required Money value stored as EstimatedAmount and EstimatedAmountCurrency.
                    // Even with AmountVaries set, both columns still need a value.
                    b.ComplexProperty(typeof(Dictionary<string, object>), "EstimatedAmount", "RenlaRa.Domain.Billing.BillReminder.EstimatedAmount#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("numeric(18,2)")
                                .HasColumnName("EstimatedAmount");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("EstimatedAmountCurrency");
                        });

                    b.HasKey("Id");

                    b.HasIndex("NextDueDate");

                    b.ToTable("BillReminders", (string)null);
                });

            // Named budget for a year with its currency. The Year index is not unique, so two
            // budgets for the same year are allowed. Its Categories are attached below with
            // cascade delete.
            modelBuilder.Entity("RenlaRa.Domain.Budgeting.Budget", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("CurrencyCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("character varying(3)");

                    b.Property<string>("Description")
                        .HasMaxLength(2000)
                        .HasColumnType("character varying(2000)");

                    b.Property<bool>("IsActive")
                        .HasColumnType("boolean");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    b.Property<int>("Year")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    b.HasIndex("Year");

                    b.ToTable("Budgets", (string)null);
                });

            // CategoryName copies a name as text and CategoryId has no foreign key, so renaming or
            // deleting a Category does not touch these rows. The (BudgetId, CategoryId) index is
            // not unique, so the same category can appear twice in one budget.
            modelBuilder.Entity("RenlaRa.Domain.Budgeting.BudgetCategory", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<bool>("AlertOnExceed")
                        .HasColumnType("boolean");

                    // AlertThreshold is nullable, so no threshold is distinct from a threshold of
                    // 0.00.
                    b.Property<decimal?>("AlertThreshold")
                        .HasPrecision(18, 2)
                        .HasColumnType("numeric(18,2)");

                    b.Property<bool>("AllowRollover")
                        .HasColumnType("boolean");

                    b.Property<decimal>("Amount")
                        .HasPrecision(18, 2)
                        .HasColumnType("numeric(18,2)");

                    b.Property<Guid>("BudgetId")
                        .HasColumnType("uuid");

                    b.Property<Guid>("CategoryId")
                        .HasColumnType("uuid");

                    b.Property<string>("CategoryName")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("CurrencyCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("character varying(3)");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<decimal>("RolloverAmount")
                        .HasPrecision(18, 2)
                        .HasColumnType("numeric(18,2)");

                    // _monthlyAmounts is a field rather than a property, mapped to the
                    // MonthlyAmountsJson column, and EF reads and writes the field directly. It is
                    // nullable text, so PostgreSQL checks nothing about its structure.
                    b.Property<string>("_monthlyAmounts")
                        .HasColumnType("text")
                        .HasColumnName("MonthlyAmountsJson");

                    b.HasKey("Id");

                    b.HasIndex("BudgetId", "CategoryId");

                    b.ToTable("BudgetCategories", (string)null);
                });

            // Category tree. ParentId names the parent row but has no foreign key, so the database
            // neither prevents cycles nor removes children along with their parent. The (Name,
            // ParentId) index is not unique, so two siblings may share a name.
            modelBuilder.Entity("RenlaRa.Domain.Categorization.Category", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<string>("Color")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    // numeric(5,2) ranges up to 999.99 with two places, so 33.333 is stored as
                    // 33.33. PostgreSQL fills 100.00 whenever EF leaves the column out of an
                    // INSERT, which it does when the property holds the CLR default 0.
                    b.Property<decimal>("DeductiblePercent")
                        .ValueGeneratedOnAdd()
                        .HasPrecision(5, 2)
                        .HasColumnType("numeric(5,2)")
                        .HasDefaultValue(100m);

                    b.Property<int>("DisplayOrder")
                        .HasColumnType("integer");

                    b.Property<string>("Icon")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<bool>("IsHidden")
                        .HasColumnType("boolean");

                    b.Property<bool>("IsSystem")
                        .HasColumnType("boolean");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<Guid?>("ParentId")
                        .HasColumnType("uuid");

                    // TaxCategoryId is a nullable uuid with no foreign key.
                    // CategoryScheduleCMappings below link categories to tax lines through their
                    // own CategoryId instead.
                    b.Property<Guid?>("TaxCategoryId")
                        .HasColumnType("uuid");

                    b.Property<int>("Type")
                        .HasColumnType("integer");

                    b.Property<int>("UsageType")
                        .HasColumnType("integer");

                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    b.HasIndex("ParentId");

                    b.HasIndex("Name", "ParentId");

                    b.ToTable("Categories", (string)null);
                });

            // Rule that assigns a category, with CategoryId nullable and unchecked. IsExpense is a
            // nullable boolean, so it has three states: null, true and false. MinAmount and
            // MaxAmount are separate nullable numeric(18,2) columns.
            modelBuilder.Entity("RenlaRa.Domain.Categorization.CategoryRule", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    // Account ids kept as text under a JSON-named column. PostgreSQL does not
                    // relate them to Accounts or check that they parse.
                    b.Property<string>("ApplicableAccountIdsJson")
                        .HasColumnType("text");

                    b.Property<int>("AppliedCount")
                        .HasColumnType("integer");

                    b.Property<Guid?>("CategoryId")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int?>("DefaultBusinessType")
                        .HasColumnType("integer");

                    b.Property<string>("Description")
                        .HasMaxLength(1000)
                        .HasColumnType("character varying(1000)");

                    b.Property<bool>("IsAutoGenerated")
                        .HasColumnType("boolean");

                    b.Property<bool>("IsEnabled")
                        .HasColumnType("boolean");

                    b.Property<bool?>("IsExpense")
                        .HasColumnType("boolean");

                    b.Property<DateTime?>("LastAppliedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<decimal?>("MaxAmount")
                        .HasPrecision(18, 2)
                        .HasColumnType("numeric(18,2)");

                    b.Property<decimal?>("MinAmount")
                        .HasPrecision(18, 2)
                        .HasColumnType("numeric(18,2)");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<int>("PatternMatchType")
                        .HasColumnType("integer");

                    b.Property<string>("PayeePattern")
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<int>("Priority")
                        .HasColumnType("integer");

                    b.Property<bool>("RequiresManualReview")
                        .HasColumnType("boolean");

                    b.Property<int>("RuleType")
                        .HasColumnType("integer");

                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    b.HasIndex("CategoryId");

                    // Non-unique Priority index: several rules may share a priority, and ordering
                    // among equal priorities is not fixed by the schema.
                    b.HasIndex("Priority");

                    b.ToTable("CategoryRules", (string)null);
                });

            // Canonical payee. Its Patterns, PayeePattern rows, are attached below with cascade
            // delete, so removing a payee removes its patterns. DefaultCategoryId is an unchecked
            // nullable uuid.
            modelBuilder.Entity("RenlaRa.Domain.Categorization.PayeeMaster", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid")
                        .HasColumnName("Id");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int>("DefaultBusinessType")
                        .HasColumnType("integer");

                    b.Property<Guid?>("DefaultCategoryId")
                        .HasColumnType("uuid");

                    // IsAutoGenerated, IsHidden and UsageCount rely on database defaults of false,
                    // false and 0. EF omits each from the INSERT when the property still holds its
                    // CLR default, so the result is the same value either way.
                    b.Property<bool>("IsAutoGenerated")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("boolean")
                        .HasDefaultValue(false);

                    b.Property<bool>("IsHidden")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("boolean")
                        .HasDefaultValue(false);

                    b.Property<DateTime?>("LastUsedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<string>("NormalizedName")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<int>("UsageCount")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasDefaultValue(0);

                    // Concurrency token: EF adds WHERE "Version" = <value read> to each UPDATE and
                    // DELETE. Nothing generates the token, so it only moves when code sets it. If
                    // two contexts read Version 4 and the first saves with 5, the second's UPDATE
                    // still asks for 4, matches no row, and throws DbUpdateConcurrencyException.
                    b.Property<int>("Version")
                        .IsConcurrencyToken()
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    b.HasIndex("NormalizedName");

                    // The UsageCount index is built in descending order. The NormalizedName index
                    // above is not unique, so two payees may share a normalized name.
                    b.HasIndex("UsageCount")
                        .IsDescending();

                    b.ToTable("PayeeMasters", (string)null);
                });

            // Alternate text that maps to a PayeeMaster. PayeeMasterId is a required cascading
            // foreign key. MatchCount and IsAutoGenerated default to 0 and false in the database.
            modelBuilder.Entity("RenlaRa.Domain.Categorization.PayeePattern", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid")
                        .HasColumnName("Id");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<bool>("IsAutoGenerated")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("boolean")
                        .HasDefaultValue(false);

                    b.Property<int>("MatchCount")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasDefaultValue(0);

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("NormalizedPattern")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<string>("OriginalPattern")
                        .IsRequired()
                        .HasMaxLength(1000)
                        .HasColumnType("character varying(1000)");

                    b.Property<Guid>("PayeeMasterId")
                        .HasColumnType("uuid");

                    b.HasKey("Id");

                    b.HasIndex("NormalizedPattern");

                    b.HasIndex("PayeeMasterId");

                    // The (NormalizedPattern, PayeeMasterId) pair is not unique, so one payee may
                    // hold the same normalized pattern on more than one row.
                    b.HasIndex("NormalizedPattern", "PayeeMasterId");

                    b.ToTable("PayeePatterns", (string)null);
                });

            // Tag with a concurrency token on Version. TransactionTags rows refer to it by TagId
            // without a foreign key.
            modelBuilder.Entity("RenlaRa.Domain.Categorization.Tag", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid")
                        .HasColumnName("Id");

                    b.Property<string>("Color")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Icon")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<bool>("IsHidden")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("boolean")
                        .HasDefaultValue(false);

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<int>("Version")
                        .IsConcurrencyToken()
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    // Unique and compared exactly, so "Food" and "food" are two different tags,
                    // while a second "Food" is rejected. Names are limited to 50 characters.
                    b.HasIndex("Name")
                        .IsUnique();

                    b.ToTable("Tags", (string)null);
                });

            // One message of a chat session, deleted along with the session. Content is required
            // unbounded text. TokenCount is nullable, so a missing count is not the same as 0.
            modelBuilder.Entity("RenlaRa.Domain.Chat.ChatMessage", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<string>("Content")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int>("OrderIndex")
                        .HasColumnType("integer");

                    b.Property<int>("Role")
                        .HasColumnType("integer");

                    b.Property<Guid>("SessionId")
                        .HasColumnType("uuid");

                    b.Property<int?>("TokenCount")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    // The (SessionId, OrderIndex) index serves reading one session's messages in
                    // OrderIndex order. It is not unique, so two messages may share an OrderIndex.
                    b.HasIndex("SessionId", "OrderIndex");

                    b.ToTable("ChatMessages", (string)null);
                });

            // Chat session header. Its Messages cascade on delete, and LastMessageAt is indexed
            // for listing sessions by recent activity.
            modelBuilder.Entity("RenlaRa.Domain.Chat.ChatSession", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<bool>("IsArchived")
                        .HasColumnType("boolean");

                    b.Property<DateTime>("LastMessageAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int>("Mode")
                        .HasColumnType("integer");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int>("Provider")
                        .HasColumnType("integer");

                    b.Property<string>("Title")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    b.HasIndex("LastMessageAt");

                    b.ToTable("ChatSessions", (string)null);
                });

            // Customer row. Its BillingAddress and ShippingAddress owned values are added below as
            // prefixed columns of this same table. Invoices refer here with Restrict, so a
            // customer that still has invoices cannot be deleted.
            modelBuilder.Entity("RenlaRa.Domain.Customers.Customer", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid")
                        .HasColumnName("Id");

                    b.Property<string>("AccountNumber")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<string>("ContactName")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int?>("CustomPaymentTermsDays")
                        .HasColumnType("integer");

                    b.Property<int>("DefaultPaymentTerms")
                        .HasColumnType("integer");

                    b.Property<string>("Email")
                        .HasMaxLength(255)
                        .HasColumnType("character varying(255)");

                    // Database default true. PostgreSQL fills it whenever EF leaves IsActive out
                    // of an INSERT; ShippingAddressSameAsBilling below works the same way.
                    b.Property<bool>("IsActive")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("boolean")
                        .HasDefaultValue(true);

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("Notes")
                        .HasMaxLength(4000)
                        .HasColumnType("character varying(4000)");

                    b.Property<string>("Phone")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<bool>("ShippingAddressSameAsBilling")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("boolean")
                        .HasDefaultValue(true);

                    b.Property<string>("TaxId")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    // Version is a concurrency token, so a stale customer edit fails with
                    // DbUpdateConcurrencyException instead of overwriting a newer one.
                    b.Property<int>("Version")
                        .IsConcurrencyToken()
                        .HasColumnType("integer");

                    b.Property<string>("Website")
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.HasKey("Id");

                    // Email, IsActive and Name each have their own index. The (IsActive, Name)
                    // index also serves listing the active customers by name.
                    b.HasIndex("Email");

                    b.HasIndex("IsActive");

                    b.HasIndex("Name");

                    b.HasIndex("IsActive", "Name");

                    b.ToTable("Customers", (string)null);
                });

            // Content-addressed store keyed by the Sha256 text itself: a hex SHA-256 digest is
            // exactly 64 characters. Storing the same content twice fails with a primary-key
            // violation. SizeBytes is a separate column that the database does not compare with
            // the length of Content.
            modelBuilder.Entity("RenlaRa.Domain.Files.FileContent", b =>
                {
                    b.Property<string>("Sha256")
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)");

                    // bytea keeps the bytes inline in the row, and IsRequired makes the column NOT
                    // NULL, so an entry cannot exist without its content.
                    b.Property<byte[]>("Content")
                        .IsRequired()
                        .HasColumnType("bytea");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("MimeType")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("character varying(255)");

                    b.Property<long>("SizeBytes")
                        .HasColumnType("bigint");

                    b.HasKey("Sha256");

                    b.ToTable("FileContents", (string)null);
                });

            // Bank statement template. FieldMappingsJson and TransactionTableConfigJson are
            // unbounded text that PostgreSQL does not check. ParentTemplateId is a nullable uuid
            // without a foreign key.
            modelBuilder.Entity("RenlaRa.Domain.Import.BankStatementTemplate", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<int>("ApprovalCount")
                        .HasColumnType("integer");

                    b.Property<string>("BankFingerprint")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("BankName")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("CreatedByUserId")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("FieldMappingsJson")
                        .HasColumnType("text");

                    b.Property<bool>("IsPublished")
                        .HasColumnType("boolean");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Notes")
                        .HasMaxLength(4000)
                        .HasColumnType("character varying(4000)");

                    b.Property<Guid?>("ParentTemplateId")
                        .HasColumnType("uuid");

                    b.Property<int>("Status")
                        .HasColumnType("integer");

                    b.Property<int>("SuccessfulUsageCount")
                        .HasColumnType("integer");

                    // TemplateVersion is a required string of up to 50 characters, unrelated to
                    // the integer Version column further down.
                    b.Property<string>("TemplateVersion")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<string>("TransactionTableConfigJson")
                        .HasColumnType("text");

                    b.Property<int>("UsageCount")
                        .HasColumnType("integer");

                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    // The BankFingerprint index is not unique, so several templates may share a
                    // fingerprint.
                    b.HasIndex("BankFingerprint");

                    b.ToTable("BankStatementTemplates", (string)null);
                });

            // Remembered decision about a suspected duplicate for one account. AppliedCount
            // defaults to 0 in the database. OriginalTransactionId is a nullable uuid without a
            // foreign key.
            modelBuilder.Entity("RenlaRa.Domain.Import.DuplicateResolution", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid")
                        .HasColumnName("Id");

                    b.Property<Guid>("AccountId")
                        .HasColumnType("uuid");

                    b.Property<decimal>("AmountPattern")
                        .HasPrecision(18, 2)
                        .HasColumnType("numeric(18,2)");

                    b.Property<int>("AppliedCount")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasDefaultValue(0);

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Fingerprint")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<DateTime?>("LastAppliedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("NormalizedPayee")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<string>("Note")
                        .HasMaxLength(1000)
                        .HasColumnType("character varying(1000)");

                    b.Property<Guid?>("OriginalTransactionId")
                        .HasColumnType("uuid");

                    b.Property<string>("Resolution")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    b.HasIndex("AccountId");

                    b.HasIndex("AppliedCount");

                    b.HasIndex("Resolution");

                    // Unique per account: a second resolution with the same Fingerprint in one
                    // account is rejected, while the same fingerprint in another account is
                    // allowed. The separate AccountId index serves queries by account alone.
                    b.HasIndex("AccountId", "Fingerprint")
                        .IsUnique();

                    b.ToTable("DuplicateResolutions", (string)null);
                });

            // Connection to a broker data provider, with UserId required here and nullable on
            // BankConnection. Its LinkedAccounts cascade on delete.
            modelBuilder.Entity("RenlaRa.Domain.Investments.BrokerConnection", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("InstitutionName")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<DateTime?>("LastAttemptedSync")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("LastError")
                        .HasMaxLength(2000)
                        .HasColumnType("character varying(2000)");

                    b.Property<DateTime?>("LastSuccessfulSync")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int>("Provider")
                        .HasColumnType("integer");

                    b.Property<int>("Status")
                        .HasColumnType("integer");

                    b.Property<string>("UserId")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("UserSecretEncrypted")
                        .IsRequired()
                        .HasMaxLength(2000)
                        .HasColumnType("character varying(2000)");

                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    b.ToTable("BrokerConnections", (string)null);
                });

            // One position: a security held in an account. SecurityId is a Restrict foreign key
            // and WalletConnectionId a SetNull one, both configured below. AccountId has no
            // foreign key at all.
            modelBuilder.Entity("RenlaRa.Domain.Investments.Holding", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid")
                        .HasColumnName("Id");

                    b.Property<Guid>("AccountId")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime?>("DateAsOf")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("FirstPurchaseDate")
                        .HasColumnType("timestamp with time zone");

                    // InstitutionPrice keeps four decimal places: 101.23456 is stored as 101.2346.
                    b.Property<decimal>("InstitutionPrice")
                        .HasPrecision(18, 4)
                        .HasColumnType("numeric(18,4)");

                    b.Property<DateTime>("LastActivityDate")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("PlaidAccountId")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<Guid>("SecurityId")
                        .HasColumnType("uuid");

                    // numeric(18,8): 10 digits before the point and 8 after, so 0.123456789 is
                    // stored as 0.12345679, and 10^10 shares or more overflow.
                    b.Property<decimal>("Shares")
                        .HasPrecision(18, 8)
                        .HasColumnType("numeric(18,8)");

                    // Concurrency token, so concurrent updates to the same holding fail rather
                    // than overwrite each other.
                    b.Property<int>("Version")
                        .IsConcurrencyToken()
                        .HasColumnType("integer");

                    b.Property<decimal?>("VestedQuantity")
                        .HasPrecision(18, 8)
                        .HasColumnType("numeric(18,8)");

                    b.Property<Guid?>("WalletConnectionId")
                        .HasColumnType("uuid");

                    b.HasKey("Id");

                    b.HasIndex("AccountId");

                    b.HasIndex("PlaidAccountId");

                    b.HasIndex("SecurityId");

                    b.HasIndex("WalletConnectionId");

                    // Unique: one account holds at most one row per security, and a second insert
                    // for the same pair is rejected. The (AccountId, Shares) index below is not
                    // unique.
                    b.HasIndex("AccountId", "SecurityId")
                        .IsUnique();

                    b.HasIndex("AccountId", "Shares");

                    b.ToTable("Holdings", (string)null);
                });

            // Investment activity for an account. Amount is a required complex Money and Fees an
            // optional owned Money added below. SecurityId is nullable with Restrict, so a
            // transaction without a security is allowed, and a security still referenced cannot be
            // deleted.
            modelBuilder.Entity("RenlaRa.Domain.Investments.InvestmentTransaction", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<Guid>("AccountId")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    // Date is a plain date, while AccountId has no foreign key. The (AccountId,
                    // Date) index serves reading one account's activity by date.
                    b.Property<DateOnly>("Date")
                        .HasColumnType("date");

                    b.Property<string>("ImportId")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<string>("Notes")
                        .HasMaxLength(4000)
                        .HasColumnType("character varying(4000)");

                    b.Property<string>("PlaidAccountId")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    // Price and Quantity both keep eight decimal places, so 0.000000015 is rounded
                    // to 0.00000002.
                    b.Property<decimal>("Price")
                        .HasPrecision(18, 8)
                        .HasColumnType("numeric(18,8)");

                    b.Property<decimal>("Quantity")
                        .HasPrecision(18, 8)
                        .HasColumnType("numeric(18,8)");

                    b.Property<Guid?>("SecurityId")
                        .HasColumnType("uuid");

                    b.Property<int>("Type")
                        .HasColumnType("integer");

                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    b.ComplexProperty(typeof(Dictionary<string, object>), "Amount", "RenlaRa.Domain.Investments.InvestmentTransaction.Amount#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("numeric(18,2)")
                                .HasColumnName("Amount");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("AmountCurrency");
                        });

                    b.HasKey("Id");

                    b.HasIndex("SecurityId");

                    b.HasIndex("AccountId", "Date");

                    b.ToTable("InvestmentTransactions", (string)null);
                });

            // Broker-side account under a BrokerConnection, deleted with it. AccountType and Mask
            // are nullable here, but required on LinkedBankAccount.
            modelBuilder.Entity("RenlaRa.Domain.Investments.LinkedBrokerAccount", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<string>("AccountType")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<decimal?>("CashBalance")
                        .HasPrecision(18, 2)
                        .HasColumnType("numeric(18,2)");

                    b.Property<Guid>("ConnectionId")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("CurrencyCode")
                        .IsRequired()
                        .HasMaxLength(3)
                        .HasColumnType("character varying(3)");

                    b.Property<string>("ExternalAccountId")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<Guid?>("InternalAccountId")
                        .HasColumnType("uuid");

                    b.Property<bool>("IsEnabled")
                        .HasColumnType("boolean");

                    b.Property<DateTime?>("LastSyncDate")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Mask")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<decimal?>("TotalValue")
                        .HasPrecision(18, 2)
                        .HasColumnType("numeric(18,2)");

                    b.HasKey("Id");

                    // Unique per connection, with the same rule as LinkedBankAccounts: an external
                    // account id may repeat only under a different connection.
                    b.HasIndex("ConnectionId", "ExternalAccountId")
                        .IsUnique();

                    b.ToTable("LinkedBrokerAccounts", (string)null);
                });

            // Price points for a security. The four prices are owned Money values added below, and
            // only ClosePrice is required. The (SecurityId, PriceDate) index is not unique, so two
            // rows for the same security and instant are both accepted.
            modelBuilder.Entity("RenlaRa.Domain.Investments.PriceHistory", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid")
                        .HasColumnName("Id");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    // PriceDate is an instant stored as timestamp with time zone. Rows that should
                    // fall on one market day need consistent instants to compare equal.
                    b.Property<DateTime>("PriceDate")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("SecurityId")
                        .HasColumnType("uuid");

                    b.Property<string>("Source")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    // Volume is a nullable bigint, so an unknown volume is null rather than 0.
                    b.Property<long?>("Volume")
                        .HasColumnType("bigint");

                    b.HasKey("Id");

                    b.HasIndex("PriceDate");

                    b.HasIndex("SecurityId");

                    b.HasIndex("SecurityId", "PriceDate");

                    b.ToTable("PriceHistory", (string)null);
                });

            // Security master data. LastPrice and PreviousClosePrice are optional owned Money
            // values below, and the Symbol index is not unique, so two securities may share a
            // symbol. Its PriceHistoryEntries cascade on delete.
            modelBuilder.Entity("RenlaRa.Domain.Investments.Security", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Cusip")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    // Plain integer without a check. The price columns themselves always keep
                    // eight decimal places whatever this holds.
                    b.Property<int>("DecimalPlaces")
                        .HasColumnType("integer");

                    b.Property<string>("Exchange")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<bool>("IsActive")
                        .HasColumnType("boolean");

                    b.Property<bool>("IsPrivateFund")
                        .HasColumnType("boolean");

                    b.Property<string>("Isin")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<DateTime?>("LastPriceDate")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<string>("Notes")
                        .HasMaxLength(4000)
                        .HasColumnType("character varying(4000)");

                    b.Property<string>("PlaidSecurityId")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("Sedol")
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<string>("Symbol")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<int>("Type")
                        .HasColumnType("integer");

                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    b.HasIndex("Symbol");

                    b.ToTable("Securities", (string)null);
                });

            // Wallet tied to an account, deleted with it. Holdings referring to it have their
            // WalletConnectionId set to null when it goes.
            modelBuilder.Entity("RenlaRa.Domain.Investments.WalletConnection", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<Guid>("AccountId")
                        .HasColumnType("uuid");

                    b.Property<string>("Address")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<int>("Chain")
                        .HasColumnType("integer");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<bool>("IsEnabled")
                        .HasColumnType("boolean");

                    b.Property<string>("Label")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("LastError")
                        .HasMaxLength(2000)
                        .HasColumnType("character varying(2000)");

                    b.Property<DateTime?>("LastSyncAttempt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime?>("LastSyncDate")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    b.HasIndex("AccountId");

                    // Unique pair: one address may appear once per Chain code. Addresses are
                    // compared exactly, so differently cased spellings of the same string count as
                    // different.
                    b.HasIndex("Address", "Chain")
                        .IsUnique();

                    b.ToTable("WalletConnections", (string)null);
                });

            // Invoice header. CustomerId is a Restrict foreign key to Customers. LineItems,
            // Payments and activities cascade from it. AmountPaid is a required complex Money.
            modelBuilder.Entity("RenlaRa.Domain.Invoicing.Invoice", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<bool>("ApplyTax")
                        .HasColumnType("boolean");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("CustomerId")
                        .HasColumnType("uuid");

                    b.Property<string>("CustomerReference")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    // DueDate, IssueDate, PaidDate, SentDate and VoidedDate are timestamp with
                    // time zone instants, whereas ScheduledInvoiceSend.DueDate below is a plain
                    // date.
                    b.Property<DateTime>("DueDate")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("InvoiceNumber")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<DateTime>("IssueDate")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Notes")
                        .HasMaxLength(4000)
                        .HasColumnType("character varying(4000)");

                    b.Property<DateTime?>("PaidDate")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime?>("SentDate")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int>("Status")
                        .HasColumnType("integer");

                    // numeric(9,4) holds up to 99999.9999, so 8.875 stays 8.875 and 8.87549
                    // becomes 8.8755.
                    b.Property<decimal?>("TaxRate")
                        .HasPrecision(9, 4)
                        .HasColumnType("numeric(9,4)");

                    b.Property<string>("Terms")
                        .HasMaxLength(4000)
                        .HasColumnType("character varying(4000)");

                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    b.Property<string>("VoidReason")
                        .HasMaxLength(1000)
                        .HasColumnType("character varying(1000)");

                    b.Property<DateTime?>("VoidedDate")
                        .HasColumnType("timestamp with time zone");

                    b.ComplexProperty(typeof(Dictionary<string, object>), "AmountPaid", "RenlaRa.Domain.Invoicing.Invoice.AmountPaid#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("numeric(18,2)")
                                .HasColumnName("AmountPaid");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("AmountPaidCurrency");
                        });

                    b.HasKey("Id");

                    b.HasIndex("CustomerId");

                    // Unique: no two invoices may share an InvoiceNumber, compared exactly as
                    // text, so "INV-1" and "inv-1" are both allowed.
                    b.HasIndex("InvoiceNumber")
                        .IsUnique();

                    b.HasIndex("Status");

                    b.ToTable("Invoices", (string)null);
                });

            // Activity entry for an invoice, deleted with it. The (InvoiceId, OccurredAt) index
            // serves reading one invoice's history in time order.
            modelBuilder.Entity("RenlaRa.Domain.Invoicing.InvoiceActivity", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<int>("ActivityType")
                        .HasColumnType("integer");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(1000)
                        .HasColumnType("character varying(1000)");

                    b.Property<string>("Details")
                        .HasMaxLength(4000)
                        .HasColumnType("character varying(4000)");

                    b.Property<Guid>("InvoiceId")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("OccurredAt")
                        .HasColumnType("timestamp with time zone");

                    b.HasKey("Id");

                    b.HasIndex("InvoiceId", "OccurredAt");

                    b.ToTable("InvoiceActivities", (string)null);
                });

            // Invoice line. Rate is a required complex Money and Quantity keeps four decimal
            // places, so 1.33335 is stored as 1.3334. CategoryId, ServiceId and InstallmentRunId
            // are unchecked nullable uuids.
            modelBuilder.Entity("RenlaRa.Domain.Invoicing.InvoiceLineItem", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<Guid?>("CategoryId")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(1000)
                        .HasColumnType("character varying(1000)");

                    b.Property<string>("Details")
                        .HasMaxLength(4000)
                        .HasColumnType("character varying(4000)");

                    b.Property<int?>("InstallmentNumber")
                        .HasColumnType("integer");

                    b.Property<Guid?>("InstallmentRunId")
                        .HasColumnType("uuid");

                    b.Property<Guid>("InvoiceId")
                        .HasColumnType("uuid");

                    b.Property<bool>("IsTaxable")
                        .HasColumnType("boolean");

                    // LineNumber is a plain integer with no unique index, so two lines of one
                    // invoice may share a number.
                    b.Property<int>("LineNumber")
                        .HasColumnType("integer");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<decimal>("Quantity")
                        .HasPrecision(18, 4)
                        .HasColumnType("numeric(18,4)");

                    b.Property<Guid?>("ServiceId")
                        .HasColumnType("uuid");

                    b.Property<string>("UnitLabel")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.ComplexProperty(typeof(Dictionary<string, object>), "Rate", "RenlaRa.Domain.Invoicing.InvoiceLineItem.Rate#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("numeric(18,2)")
                                .HasColumnName("Rate");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("RateCurrency");
                        });

                    b.HasKey("Id");

                    b.HasIndex("InstallmentRunId");

                    b.HasIndex("InvoiceId");

                    b.ToTable("InvoiceLineItems", (string)null);
                });

            // Payment applied to an invoice, deleted with it. LinkedSplitId and
            // LinkedTransactionId are indexed but carry no foreign keys, so they can outlive the
            // split or transaction they name.
            modelBuilder.Entity("RenlaRa.Domain.Invoicing.InvoicePayment", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("InvoiceId")
                        .HasColumnType("uuid");

                    b.Property<Guid?>("LinkedSplitId")
                        .HasColumnType("uuid");

                    b.Property<Guid?>("LinkedTransactionId")
                        .HasColumnType("uuid");

                    b.Property<int>("Method")
                        .HasColumnType("integer");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Notes")
                        .HasMaxLength(2000)
                        .HasColumnType("character varying(2000)");

                    b.Property<DateTime>("PaymentDate")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("RecordedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("ReferenceNumber")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    // Required Money written to Amount and AmountCurrency. Nothing in the schema
                    // checks the sum of payments against the invoice's AmountPaid.
                    b.ComplexProperty(typeof(Dictionary<string, object>), "Amount", "RenlaRa.Domain.Invoicing.InvoicePayment.Amount#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("numeric(18,2)")
                                .HasColumnName("Amount");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("AmountCurrency");
                        });

                    b.HasKey("Id");

                    b.HasIndex("InvoiceId");

                    b.HasIndex("LinkedSplitId");

                    b.HasIndex("LinkedTransactionId");

                    b.ToTable("InvoicePayments", (string)null);
                });

            // Template for generating invoices on a schedule. Several columns have database
            // defaults: PaymentTermsDays 30, Interval 1, and 0 for the counters and codes. Each
            // default applies only when EF leaves that column out of the INSERT, which happens
            // when the property still holds its CLR default.
            modelBuilder.Entity("RenlaRa.Domain.Invoicing.RecurringInvoice", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid")
                        .HasColumnName("Id");

                    b.Property<bool>("ApplyTax")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("boolean")
                        .HasDefaultValue(false);

                    b.Property<string>("BccEmail")
                        .HasMaxLength(1000)
                        .HasColumnType("character varying(1000)");

                    b.Property<string>("CcEmail")
                        .HasMaxLength(1000)
                        .HasColumnType("character varying(1000)");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("CustomerId")
                        .HasColumnType("uuid");

                    b.Property<int?>("DayOfMonth")
                        .HasColumnType("integer");

                    b.Property<int?>("DayOfWeek")
                        .HasColumnType("integer");

                    b.Property<int>("DaysBeforeDue")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasDefaultValue(0);

                    // EndAfterOccurrences and EndDate are both nullable, so a template may have
                    // either limit, both, or neither.
                    b.Property<int?>("EndAfterOccurrences")
                        .HasColumnType("integer");

                    b.Property<DateOnly?>("EndDate")
                        .HasColumnType("date");

                    b.Property<int>("Frequency")
                        .HasColumnType("integer");

                    b.Property<int>("GeneratedCount")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasDefaultValue(0);

                    b.Property<int>("Interval")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasDefaultValue(1);

                    b.Property<DateOnly?>("LastGeneratedDate")
                        .HasColumnType("date");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<DateOnly>("NextGenerationDate")
                        .HasColumnType("date");

                    b.Property<string>("Notes")
                        .HasMaxLength(2000)
                        .HasColumnType("character varying(2000)");

                    b.Property<DateTime?>("PausedDate")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int>("PaymentTermsDays")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasDefaultValue(30);

                    b.Property<int>("SendMode")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasDefaultValue(0);

                    b.Property<int>("SendOffsetDays")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasDefaultValue(0);

                    b.Property<DateOnly>("StartDate")
                        .HasColumnType("date");

                    b.Property<int>("Status")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasDefaultValue(0);

                    // numeric(5,2), unlike Invoice.TaxRate's numeric(9,4): at most 999.99 and two
                    // places, so 8.875 becomes 8.88 here.
                    b.Property<decimal?>("TaxRate")
                        .HasPrecision(5, 2)
                        .HasColumnType("numeric(5,2)");

                    b.Property<string>("Terms")
                        .HasMaxLength(2000)
                        .HasColumnType("character varying(2000)");

                    // Concurrency token: an edit based on an outdated read fails with
                    // DbUpdateConcurrencyException.
                    b.Property<int>("Version")
                        .IsConcurrencyToken()
                        .HasColumnType("integer");

                    b.Property<int?>("WeekOrdinal")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    b.HasIndex("CustomerId");

                    b.HasIndex("NextGenerationDate");

                    b.HasIndex("Status");

                    // Serves queries that filter on Status and then range over NextGenerationDate.
                    // The single-column indexes on each cover filters on one of them alone.
                    b.HasIndex("Status", "NextGenerationDate");

                    b.ToTable("RecurringInvoices", (string)null);
                });

            // Line of a recurring invoice template, deleted with its RecurringInvoice. IsTaxable
            // defaults to true in the database and InstallmentWarningDismissed to false.
            modelBuilder.Entity("RenlaRa.Domain.Invoicing.RecurringInvoiceLineItem", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid")
                        .HasColumnName("Id");

                    b.Property<Guid?>("CategoryId")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<string>("Details")
                        .HasMaxLength(2000)
                        .HasColumnType("character varying(2000)");

                    // InstallmentAppendCounter is a nullable boolean, so it holds three states,
                    // while InstallmentCount and InstallmentTotal may be empty.
                    b.Property<bool?>("InstallmentAppendCounter")
                        .HasColumnType("boolean");

                    b.Property<int?>("InstallmentCount")
                        .HasColumnType("integer");

                    b.Property<Guid?>("InstallmentRunId")
                        .HasColumnType("uuid");

                    b.Property<decimal?>("InstallmentTotal")
                        .HasPrecision(18, 2)
                        .HasColumnType("numeric(18,2)");

                    b.Property<bool>("InstallmentWarningDismissed")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("boolean")
                        .HasDefaultValue(false);

                    b.Property<bool>("IsTaxable")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("boolean")
                        .HasDefaultValue(true);

                    b.Property<int>("LineNumber")
                        .HasColumnType("integer");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<decimal>("Quantity")
                        .HasPrecision(18, 4)
                        .HasColumnType("numeric(18,4)");

                    // A bare numeric(18,2) column named Rate with no currency column, whereas
                    // InvoiceLineItem stores Rate as Money with a RateCurrency column beside it.
                    b.Property<decimal>("Rate")
                        .HasPrecision(18, 2)
                        .HasColumnType("numeric(18,2)")
                        .HasColumnName("Rate");

                    b.Property<Guid>("RecurringInvoiceId")
                        .HasColumnType("uuid");

                    b.Property<Guid?>("ServiceId")
                        .HasColumnType("uuid");

                    b.Property<string>("UnitLabel")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.HasKey("Id");

                    b.HasIndex("RecurringInvoiceId");

                    b.HasIndex("ServiceId");

                    // The (RecurringInvoiceId, LineNumber) index serves reading a template's lines
                    // in order. It is not unique, so line numbers may repeat.
                    b.HasIndex("RecurringInvoiceId", "LineNumber");

                    b.ToTable("RecurringInvoiceLineItems", (string)null);
                });

            // Planned e-mail send of a generated invoice. InvoiceId and RecurringInvoiceId are
            // required but unchecked uuids. AttemptCount and Status default to 0 in the database.
            modelBuilder.Entity("RenlaRa.Domain.Invoicing.ScheduledInvoiceSend", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid")
                        .HasColumnName("Id");

                    b.Property<int>("AttemptCount")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasDefaultValue(0);

                    b.Property<string>("BccEmail")
                        .HasMaxLength(1000)
                        .HasColumnType("character varying(1000)");

                    b.Property<string>("CcEmail")
                        .HasMaxLength(1000)
                        .HasColumnType("character varying(1000)");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateOnly>("DueDate")
                        .HasColumnType("date");

                    b.Property<Guid>("InvoiceId")
                        .HasColumnType("uuid");

                    b.Property<DateTime?>("LastAttemptAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("LastError")
                        .HasMaxLength(1000)
                        .HasColumnType("character varying(1000)");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    // 320 characters covers the longest address that a 64-character local part,
                    // the @, and a 255-character domain allow.
                    b.Property<string>("RecipientEmail")
                        .IsRequired()
                        .HasMaxLength(320)
                        .HasColumnType("character varying(320)");

                    b.Property<Guid>("RecurringInvoiceId")
                        .HasColumnType("uuid");

                    b.Property<DateTime?>("SentAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int>("Status")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasDefaultValue(0);

                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    // The explicit names match EF's usual IX_<table>_<columns> form. Giving them
                    // fixes the names, so they stay the same even if a property or table is
                    // renamed.
                    b.HasIndex("InvoiceId")
                        .HasDatabaseName("IX_ScheduledInvoiceSends_InvoiceId");

                    b.HasIndex("RecurringInvoiceId")
                        .HasDatabaseName("IX_ScheduledInvoiceSends_RecurringInvoiceId");

                    // Status first, then DueDate: serves finding sends in a given status whose due
                    // date falls in a range.
                    b.HasIndex("Status", "DueDate")
                        .HasDatabaseName("IX_ScheduledInvoiceSends_Status_DueDate");

                    b.ToTable("ScheduledInvoiceSends", (string)null);
                });

            // Maps a marketplace fee description to a target category and, optionally, an account.
            // Priority defaults to 100 in the database and TimesApplied to 0. TargetCategoryId is
            // required but not a foreign key.
            modelBuilder.Entity("RenlaRa.Domain.Marketplace.FeeMapping", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid")
                        .HasColumnName("Id");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Description")
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<bool>("IsAutoApproved")
                        .HasColumnType("boolean");

                    b.Property<bool>("IsSystemDefault")
                        .HasColumnType("boolean");

                    b.Property<DateTime?>("LastAppliedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int>("LineCategory")
                        .HasColumnType("integer");

                    b.Property<string>("MarketplaceKey")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<int>("MatchType")
                        .HasColumnType("integer");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    // Platform is a nullable integer code here, while MarketplaceAccount and
                    // MarketplaceProductCost store it as required.
                    b.Property<int?>("Platform")
                        .HasColumnType("integer");

                    b.Property<int>("Priority")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasDefaultValue(100);

                    b.Property<Guid?>("TargetAccountId")
                        .HasColumnType("uuid");

                    b.Property<Guid>("TargetCategoryId")
                        .HasColumnType("uuid");

                    b.Property<int>("TimesApplied")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasDefaultValue(0);

                    b.Property<int>("Version")
                        .IsConcurrencyToken()
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    b.HasIndex("Priority");

                    // The (Platform, MarketplaceKey) index is not unique, so two mappings may
                    // share a platform and key, with Priority available to rank them.
                    b.HasIndex("Platform", "MarketplaceKey");

                    b.ToTable("FeeMappings", (string)null);
                });

            // One seller account on a marketplace. ClearingAccountId is a required uuid but not a
            // foreign key. EnableAccrualSplitting and IsMarketplaceFacilitator default to true in
            // the database.
            modelBuilder.Entity("RenlaRa.Domain.Marketplace.MarketplaceAccount", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid")
                        .HasColumnName("Id");

                    // ApiKeyEncrypted and RefreshTokenEncrypted are nullable varchar(2000), so
                    // longer values fail on save.
                    b.Property<string>("ApiKeyEncrypted")
                        .HasMaxLength(2000)
                        .HasColumnType("character varying(2000)");

                    b.Property<Guid>("ClearingAccountId")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("DefaultSalesAccountId")
                        .HasColumnType("uuid");

                    b.Property<bool>("EnableAccrualSplitting")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("boolean")
                        .HasDefaultValue(true);

                    b.Property<bool>("IsMarketplaceFacilitator")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("boolean")
                        .HasDefaultValue(true);

                    b.Property<DateTime?>("LastSyncAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<int>("Platform")
                        .HasColumnType("integer");

                    b.Property<string>("RefreshTokenEncrypted")
                        .HasMaxLength(2000)
                        .HasColumnType("character varying(2000)");

                    b.Property<string>("SellerId")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<int>("Status")
                        .HasColumnType("integer");

                    b.Property<string>("StoreUrl")
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<int>("SyncStatus")
                        .HasColumnType("integer");

                    b.Property<Guid?>("TaxClearingAccountId")
                        .HasColumnType("uuid");

                    b.Property<int>("Version")
                        .IsConcurrencyToken()
                        .HasColumnType("integer");

                    // Currency complex value stored in three columns of the account row:
                    // DefaultCurrencyCode, DefaultCurrencyDecimalPlaces and DefaultCurrencySymbol.
                    // The symbol is limited to 5 characters.
                    b.ComplexProperty(typeof(Dictionary<string, object>), "DefaultCurrency", "RenlaRa.Domain.Marketplace.MarketplaceAccount.DefaultCurrency#Currency", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<string>("Code")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("DefaultCurrencyCode");

                            b1.Property<int>("DecimalPlaces")
                                .HasColumnType("integer")
                                .HasColumnName("DefaultCurrencyDecimalPlaces");

                            b1.Property<string>("Symbol")
                                .IsRequired()
                                .HasMaxLength(5)
                                .HasColumnType("character varying(5)")
                                .HasColumnName("DefaultCurrencySymbol");
                        });

                    b.HasKey("Id");

                    b.HasIndex("ClearingAccountId");

                    b.HasIndex("Platform");

                    b.HasIndex("Status");

                    b.ToTable("MarketplaceAccounts", (string)null);
                });

            // Per-unit cost of a product SKU on a platform, with Version as a concurrency token.
            modelBuilder.Entity("RenlaRa.Domain.Marketplace.MarketplaceProductCost", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid")
                        .HasColumnName("Id");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int>("Platform")
                        .HasColumnType("integer");

                    b.Property<string>("ProductName")
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<string>("Sku")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<int>("Version")
                        .IsConcurrencyToken()
                        .HasColumnType("integer");

                    // The currency column is named CostCurrencyCode rather than following the
                    // <Name>Currency form used elsewhere, so raw SQL must use that name.
                    b.ComplexProperty(typeof(Dictionary<string, object>), "CostPerUnit", "RenlaRa.Domain.Marketplace.MarketplaceProductCost.CostPerUnit#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("numeric(18,2)")
                                .HasColumnName("CostPerUnit");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("CostCurrencyCode");
                        });

                    b.HasKey("Id");

                    // Unique pair: one cost row per SKU per platform. The same SKU text on another
                    // platform is a separate row.
                    b.HasIndex("Sku", "Platform")
                        .IsUnique();

                    b.ToTable("MarketplaceProductCosts", (string)null);
                });

            // Payout settlement from a marketplace. Its lines cascade from it.
            // MatchedDepositTransactionId is an unchecked nullable uuid, and IsReconciled defaults
            // to false in the database.
            modelBuilder.Entity("RenlaRa.Domain.Marketplace.Settlement", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid")
                        .HasColumnName("Id");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateOnly?>("DepositDate")
                        .HasColumnType("date");

                    b.Property<string>("ExternalGroupId")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("ExternalSettlementId")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("ImportNotes")
                        .HasMaxLength(2000)
                        .HasColumnType("character varying(2000)");

                    b.Property<int>("ImportSource")
                        .HasColumnType("integer");

                    b.Property<DateTime>("ImportedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<bool>("IsReconciled")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("boolean")
                        .HasDefaultValue(false);

                    b.Property<Guid>("MarketplaceAccountId")
                        .HasColumnType("uuid");

                    b.Property<Guid?>("MatchedDepositTransactionId")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateOnly>("PeriodEnd")
                        .HasColumnType("date");

                    b.Property<DateOnly>("PeriodStart")
                        .HasColumnType("date");

                    // Nullable bytea with no length limit, holding whatever bytes the code writes.
                    // PostgreSQL does not inspect them.
                    b.Property<byte[]>("RawDataCompressed")
                        .HasColumnType("bytea");

                    b.Property<int>("Status")
                        .HasColumnType("integer");

                    b.Property<int>("Version")
                        .IsConcurrencyToken()
                        .HasColumnType("integer");

                    // The five required complex Money values here, plus the two owned ones below,
                    // give a settlement fourteen money columns in one row, each amount with its
                    // own currency column. Nothing in the schema checks that NetPayout equals
                    // GrossSales less fees, refunds and tax.
                    b.ComplexProperty(typeof(Dictionary<string, object>), "GrossSales", "RenlaRa.Domain.Marketplace.Settlement.GrossSales#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("numeric(18,2)")
                                .HasColumnName("GrossSales");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("GrossSalesCurrency");
                        });

                    b.ComplexProperty(typeof(Dictionary<string, object>), "NetPayout", "RenlaRa.Domain.Marketplace.Settlement.NetPayout#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("numeric(18,2)")
                                .HasColumnName("NetPayout");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("NetPayoutCurrency");
                        });

                    b.ComplexProperty(typeof(Dictionary<string, object>), "TotalFees", "RenlaRa.Domain.Marketplace.Settlement.TotalFees#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("numeric(18,2)")
                                .HasColumnName("TotalFees");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("TotalFeesCurrency");
                        });

                    b.ComplexProperty(typeof(Dictionary<string, object>), "TotalRefunds", "RenlaRa.Domain.Marketplace.Settlement.TotalRefunds#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("numeric(18,2)")
                                .HasColumnName("TotalRefunds");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("TotalRefundsCurrency");
                        });

                    b.ComplexProperty(typeof(Dictionary<string, object>), "TotalTax", "RenlaRa.Domain.Marketplace.Settlement.TotalTax#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("numeric(18,2)")
                                .HasColumnName("TotalTax");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("TotalTaxCurrency");
                        });

                    b.HasKey("Id");

                    b.HasIndex("DepositDate");

                    b.HasIndex("MarketplaceAccountId");

                    b.HasIndex("PeriodStart");

                    b.HasIndex("Status");

                    // Unique per marketplace account, so importing the same ExternalSettlementId
                    // twice for one account is rejected. The same id under another account is
                    // allowed.
                    b.HasIndex("MarketplaceAccountId", "ExternalSettlementId")
                        .IsUnique();

                    // Serves finding one account's settlements by period. Overlapping periods are
                    // not prevented, since the index is not unique.
                    b.HasIndex("MarketplaceAccountId", "PeriodStart", "PeriodEnd");

                    b.ToTable("Settlements", (string)null);
                });

            // One line of a settlement, deleted with it. MappedAccountId, MappedCategoryId,
            // AppliedMappingRuleId and CreatedTransactionId are all nullable uuids with no foreign
            // keys.
            modelBuilder.Entity("RenlaRa.Domain.Marketplace.SettlementLine", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid")
                        .HasColumnName("Id");

                    b.Property<DateOnly?>("AccrualDate")
                        .HasColumnType("date");

                    b.Property<string>("AmountDescription")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<Guid?>("AppliedMappingRuleId")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("CreatedTransactionId")
                        .HasColumnType("uuid");

                    // FiscalMonth and FiscalYear are nullable integers without range checks, so a
                    // month of 13 would be stored as given.
                    b.Property<int?>("FiscalMonth")
                        .HasColumnType("integer");

                    b.Property<int?>("FiscalYear")
                        .HasColumnType("integer");

                    b.Property<int>("LineCategory")
                        .HasColumnType("integer");

                    b.Property<Guid?>("MappedAccountId")
                        .HasColumnType("uuid");

                    b.Property<Guid?>("MappedCategoryId")
                        .HasColumnType("uuid");

                    b.Property<int>("MappingConfidence")
                        .HasColumnType("integer");

                    b.Property<string>("Marketplace")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("NormalizedDescription")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<string>("OrderId")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<DateOnly>("PostingDate")
                        .HasColumnType("date");

                    b.Property<Guid>("SettlementId")
                        .HasColumnType("uuid");

                    b.Property<string>("Sku")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("TransactionType")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.ComplexProperty(typeof(Dictionary<string, object>), "Amount", "RenlaRa.Domain.Marketplace.SettlementLine.Amount#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("numeric(18,2)")
                                .HasColumnName("Amount");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("AmountCurrency");
                        });

                    b.HasKey("Id");

                    b.HasIndex("LineCategory");

                    b.HasIndex("MappingConfidence");

                    b.HasIndex("PostingDate");

                    b.HasIndex("SettlementId");

                    // The (SettlementId, LineCategory) index serves reading one settlement's lines
                    // of a given category. The single SettlementId index also backs the cascading
                    // key.
                    b.HasIndex("SettlementId", "LineCategory");

                    b.ToTable("SettlementLines", (string)null);
                });

            // Trip log entry for a vehicle. VehicleId is a Restrict foreign key. IsBusiness
            // defaults to true and IsRoundTrip to false in the database. ProjectId is an unchecked
            // nullable uuid.
            modelBuilder.Entity("RenlaRa.Domain.Mileage.MileageEntry", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid")
                        .HasColumnName("Id");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateOnly>("Date")
                        .HasColumnType("date");

                    b.Property<string>("EndLocation")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<bool>("IsBusiness")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("boolean")
                        .HasDefaultValue(true);

                    b.Property<bool>("IsRoundTrip")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("boolean")
                        .HasDefaultValue(false);

                    // Miles are numeric(10,2), up to 99999999.99. Nothing relates them to the two
                    // odometer readings, which keep one decimal place, so 12345.67 becomes
                    // 12345.7.
                    b.Property<decimal>("Miles")
                        .HasPrecision(10, 2)
                        .HasColumnType("numeric(10,2)");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Notes")
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<decimal?>("OdometerEnd")
                        .HasPrecision(12, 1)
                        .HasColumnType("numeric(12,1)");

                    b.Property<decimal?>("OdometerStart")
                        .HasPrecision(12, 1)
                        .HasColumnType("numeric(12,1)");

                    b.Property<Guid?>("ProjectId")
                        .HasColumnType("uuid");

                    b.Property<string>("Purpose")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    // numeric(6,4) holds up to 99.9999, so 0.655 is stored as 0.6550 and 0.65549
                    // as 0.6555.
                    b.Property<decimal>("RatePerMile")
                        .HasPrecision(6, 4)
                        .HasColumnType("numeric(6,4)");

                    b.Property<string>("StartLocation")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<Guid>("VehicleId")
                        .HasColumnType("uuid");

                    b.Property<int>("Version")
                        .IsConcurrencyToken()
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    b.HasIndex("Date");

                    b.HasIndex("ProjectId");

                    b.HasIndex("VehicleId");

                    // The (Date, VehicleId) index leads with Date, so it serves date ranges with
                    // an optional vehicle filter. VehicleId alone has its own index.
                    b.HasIndex("Date", "VehicleId");

                    b.ToTable("MileageEntries", (string)null);
                });

            // Vehicle that mileage entries refer to with Restrict, so a vehicle that still has
            // entries cannot be deleted. Year is a nullable integer.
            modelBuilder.Entity("RenlaRa.Domain.Mileage.Vehicle", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<bool>("IsActive")
                        .HasColumnType("boolean");

                    b.Property<bool>("IsDefault")
                        .HasColumnType("boolean");

                    b.Property<string>("Make")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("Model")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("Notes")
                        .HasMaxLength(2000)
                        .HasColumnType("character varying(2000)");

                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    b.Property<int?>("Year")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    b.ToTable("Vehicles", (string)null);
                });

            // Valuation of a property account. Most columns carry explicit names equal to their
            // property names, except SourcesJson. The Money currency column is CurrencyCode.
            // AccountId has no foreign key.
            modelBuilder.Entity("RenlaRa.Domain.RealEstate.PropertyValuation", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid")
                        .HasColumnName("Id");

                    b.Property<Guid>("AccountId")
                        .HasColumnType("uuid")
                        .HasColumnName("AccountId");

                    b.Property<int>("Confidence")
                        .HasColumnType("integer")
                        .HasColumnName("Confidence");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int>("Method")
                        .HasColumnType("integer")
                        .HasColumnName("Method");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Notes")
                        .HasMaxLength(1000)
                        .HasColumnType("character varying(1000)")
                        .HasColumnName("Notes");

                    // The property is SourcesJson but the column is Sources, so raw SQL has to use
                    // Sources. The column is unbounded nullable text.
                    b.Property<string>("SourcesJson")
                        .HasColumnType("text")
                        .HasColumnName("Sources");

                    b.Property<DateOnly>("ValuationDate")
                        .HasColumnType("date")
                        .HasColumnName("ValuationDate");

                    b.Property<int>("Version")
                        .IsConcurrencyToken()
                        .HasColumnType("integer");

                    b.ComplexProperty(typeof(Dictionary<string, object>), "ConsensusValue", "RenlaRa.Domain.RealEstate.PropertyValuation.ConsensusValue#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("numeric(18,2)")
                                .HasColumnName("ConsensusValue");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("CurrencyCode");
                        });

                    b.HasKey("Id");

                    b.HasIndex("AccountId");

                    // The (AccountId, ValuationDate) index is not unique, so an account may have
                    // more than one valuation on the same date.
                    b.HasIndex("AccountId", "ValuationDate");

                    b.ToTable("PropertyValuations", (string)null);
                });

            // A reconciliation run for an account and statement date. StatementId is an unchecked
            // nullable uuid. OpeningBalance and StatementBalance are required Money values in this
            // row.
            modelBuilder.Entity("RenlaRa.Domain.Reconciliation.Reconciliation", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<Guid>("AccountId")
                        .HasColumnType("uuid");

                    b.Property<int>("AdjustmentCount")
                        .HasColumnType("integer");

                    b.Property<DateTime?>("CompletedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Notes")
                        .HasMaxLength(4000)
                        .HasColumnType("character varying(4000)");

                    b.Property<DateTime>("StartedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateOnly>("StatementDate")
                        .HasColumnType("date");

                    b.Property<Guid?>("StatementId")
                        .HasColumnType("uuid");

                    b.Property<int>("Status")
                        .HasColumnType("integer");

                    b.Property<int>("TransactionCount")
                        .HasColumnType("integer");

                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    // The _reconciledTransactionIds field is mapped to the
                    // ReconciledTransactionIdsJson text column. Because the column is NOT NULL,
                    // even an empty list has to be written as some non-null string.
                    b.Property<string>("_reconciledTransactionIds")
                        .IsRequired()
                        .HasColumnType("text")
                        .HasColumnName("ReconciledTransactionIdsJson");

                    b.ComplexProperty(typeof(Dictionary<string, object>), "OpeningBalance", "RenlaRa.Domain.Reconciliation.Reconciliation.OpeningBalance#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("numeric(18,2)")
                                .HasColumnName("OpeningBalance");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("OpeningBalanceCurrency");
                        });

                    b.ComplexProperty(typeof(Dictionary<string, object>), "StatementBalance", "RenlaRa.Domain.Reconciliation.Reconciliation.StatementBalance#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("numeric(18,2)")
                                .HasColumnName("StatementBalance");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("StatementBalanceCurrency");
                        });

                    b.HasKey("Id");

                    b.HasIndex("AccountId", "StatementDate");

                    b.ToTable("Reconciliations", (string)null);
                });

            // A repeating transaction definition for an account. AccountId and CategoryId have no
            // foreign keys. The Amount Money value uses the Amount and AmountCurrency columns.
            // GeneratedCount and Interval have no database defaults.
            modelBuilder.Entity("RenlaRa.Domain.Scheduling.ScheduledTransaction", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<Guid>("AccountId")
                        .HasColumnType("uuid");

                    b.Property<bool>("AutoPost")
                        .HasColumnType("boolean");

                    b.Property<Guid?>("CategoryId")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    // DayOfMonth, DayOfWeek, WeekOrdinal, EndAfterOccurrences and EndDate are all
                    // nullable integers or dates with no checks, so any combination of them may be
                    // stored.
                    b.Property<int?>("DayOfMonth")
                        .HasColumnType("integer");

                    b.Property<int?>("DayOfWeek")
                        .HasColumnType("integer");

                    b.Property<int>("DaysInAdvance")
                        .HasColumnType("integer");

                    b.Property<int?>("EndAfterOccurrences")
                        .HasColumnType("integer");

                    b.Property<DateOnly?>("EndDate")
                        .HasColumnType("date");

                    b.Property<int>("Frequency")
                        .HasColumnType("integer");

                    b.Property<int>("GeneratedCount")
                        .HasColumnType("integer");

                    b.Property<int>("Interval")
                        .HasColumnType("integer");

                    b.Property<bool>("IsActive")
                        .HasColumnType("boolean");

                    b.Property<bool>("IsBusiness")
                        .HasColumnType("boolean");

                    b.Property<DateOnly?>("LastGeneratedDate")
                        .HasColumnType("date");

                    b.Property<string>("Memo")
                        .HasMaxLength(2000)
                        .HasColumnType("character varying(2000)");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateOnly>("NextDueDate")
                        .HasColumnType("date");

                    b.Property<string>("Payee")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<DateOnly>("StartDate")
                        .HasColumnType("date");

                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    b.Property<int?>("WeekOrdinal")
                        .HasColumnType("integer");

                    b.ComplexProperty(typeof(Dictionary<string, object>), "Amount", "RenlaRa.Domain.Scheduling.ScheduledTransaction.Amount#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("numeric(18,2)")
                                .HasColumnName("Amount");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("AmountCurrency");
                        });

                    b.HasKey("Id");

                    b.HasIndex("AccountId");

                    b.HasIndex("NextDueDate");

                    b.ToTable("ScheduledTransactions", (string)null);
                });

            // Billable service with a default rate. The Name index is not unique.
            // DefaultCategoryId is an unchecked nullable uuid. UsageCount and SortOrder are plain
            // integers with no defaults.
            modelBuilder.Entity("RenlaRa.Domain.Services.Service", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<string>("Code")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("DefaultCategoryId")
                        .HasColumnType("uuid");

                    b.Property<string>("Description")
                        .HasMaxLength(2000)
                        .HasColumnType("character varying(2000)");

                    b.Property<bool>("IsActive")
                        .HasColumnType("boolean");

                    b.Property<bool>("IsTaxable")
                        .HasColumnType("boolean");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<int>("RateType")
                        .HasColumnType("integer");

                    b.Property<int>("SortOrder")
                        .HasColumnType("integer");

                    b.Property<string>("UnitLabel")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<int>("UsageCount")
                        .HasColumnType("integer");

                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    // Required Money in DefaultRate and DefaultRateCurrency, so every service row
                    // needs a rate and a currency, even 0.00.
                    b.ComplexProperty(typeof(Dictionary<string, object>), "DefaultRate", "RenlaRa.Domain.Services.Service.DefaultRate#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("numeric(18,2)")
                                .HasColumnName("DefaultRate");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("DefaultRateCurrency");
                        });

                    b.HasKey("Id");

                    b.HasIndex("Name");

                    b.ToTable("Services", (string)null);
                });

            // Stores Argon2 key-derivation settings (iterations, memory in kilobytes, parallelism)
            // alongside a salt and a verifier string, with Version as a concurrency token.
            modelBuilder.Entity("RenlaRa.Domain.Settings.InstanceSecretMeta", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid")
                        .HasColumnName("Id");

                    b.Property<int>("Argon2Iterations")
                        .HasColumnType("integer");

                    b.Property<int>("Argon2MemoryKb")
                        .HasColumnType("integer");

                    b.Property<int>("Argon2Parallelism")
                        .HasColumnType("integer");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    // bytea takes no length modifier in PostgreSQL, so HasMaxLength(64) is only
                    // model metadata here, and the database itself accepts a longer salt.
                    b.Property<byte[]>("Salt")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("bytea");

                    b.Property<string>("Verifier")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<int>("Version")
                        .IsConcurrencyToken()
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    b.ToTable("InstanceSecretMeta", (string)null);
                });

            // Key-value setting grouped by Category. Value is required and limited to 4000
            // characters. IsEncrypted is a plain flag stored next to it.
            modelBuilder.Entity("RenlaRa.Domain.Settings.InstanceSetting", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid")
                        .HasColumnName("Id");

                    b.Property<string>("Category")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<bool>("IsEncrypted")
                        .HasColumnType("boolean");

                    b.Property<string>("Key")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Value")
                        .IsRequired()
                        .HasMaxLength(4000)
                        .HasColumnType("character varying(4000)");

                    b.Property<string>("ValueType")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<int>("Version")
                        .IsConcurrencyToken()
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    // Unique pair: the same Key may exist once per Category, so ("Mail", "Host")
                    // and ("Sync", "Host") can both exist, while a second ("Mail", "Host") is
                    // rejected.
                    b.HasIndex("Category", "Key")
                        .IsUnique();

                    b.ToTable("InstanceSettings", (string)null);
                });

            // The only entity whose integer key is generated by the database. It uses UpdatedAt
            // rather than ModifiedAt and has no Version column.
            modelBuilder.Entity("RenlaRa.Domain.Settings.SharedSetting", b =>
                {
                    // ValueGeneratedOnAdd on an identity column: EF leaves Id out of the INSERT
                    // while it holds 0 and reads the new value back from PostgreSQL. Because the
                    // identity is BY DEFAULT, an INSERT may still supply its own Id.
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<string>("Category")
                        .IsRequired()
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<bool>("IsEncrypted")
                        .HasColumnType("boolean");

                    b.Property<string>("Key")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<DateTime>("UpdatedAt")
                        .HasColumnType("timestamp with time zone");

                    // Value is nullable here and allows up to 10000 characters, unlike
                    // InstanceSetting.Value, which is required and capped at 4000.
                    b.Property<string>("Value")
                        .HasMaxLength(10000)
                        .HasColumnType("character varying(10000)");

                    b.Property<string>("ValueType")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.HasKey("Id");

                    // Same rule as InstanceSettings: unique per (Category, Key) and compared
                    // exactly as text.
                    b.HasIndex("Category", "Key")
                        .IsUnique();

                    b.ToTable("SharedSettings", (string)null);
                });

            // User preference stored as a string with its type name. Value is required unbounded
            // text, and Category is nullable.
            modelBuilder.Entity("RenlaRa.Domain.Settings.UserPreference", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<string>("Category")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Key")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Value")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("ValueType")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    // Unique on Key alone: the same Key cannot appear twice even under different
                    // categories, since Category is not part of the index.
                    b.HasIndex("Key")
                        .IsUnique();

                    b.ToTable("UserPreferences", (string)null);
                });

            // Parser definition for one bank fingerprint and account type. ActiveScriptContent is
            // nullable text. Its Versions cascade on delete. Confidence is a double.
            modelBuilder.Entity("RenlaRa.Domain.StatementExtractor.StatementParser", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<string>("AccountType")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<string>("ActiveScriptContent")
                        .HasColumnType("text");

                    b.Property<int>("ActiveVersionNumber")
                        .HasColumnType("integer");

                    b.Property<string>("AzureBlobUrl")
                        .HasMaxLength(2000)
                        .HasColumnType("character varying(2000)");

                    b.Property<string>("BankFingerprint")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("BankName")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<double>("Confidence")
                        .HasColumnType("double precision");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime?>("LastDownloadedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Notes")
                        .HasMaxLength(4000)
                        .HasColumnType("character varying(4000)");

                    b.Property<DateTime?>("PublishedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int>("Status")
                        .HasColumnType("integer");

                    b.Property<int>("SuccessCount")
                        .HasColumnType("integer");

                    b.Property<int>("UsageCount")
                        .HasColumnType("integer");

                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    // The (BankFingerprint, AccountType) index is not unique, so several parsers
                    // may exist for one fingerprint and account type.
                    b.HasIndex("BankFingerprint", "AccountType");

                    b.ToTable("StatementParsers", (string)null);
                });

            // A numbered script revision of a StatementParser, deleted with it. ScriptContent is
            // required text.
            modelBuilder.Entity("RenlaRa.Domain.StatementExtractor.StatementParserVersion", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<double>("Confidence")
                        .HasColumnType("double precision");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("GeneratedBy")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<bool>("IsActive")
                        .HasColumnType("boolean");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("ParserId")
                        .HasColumnType("uuid");

                    b.Property<string>("RollbackReason")
                        .HasMaxLength(1000)
                        .HasColumnType("character varying(1000)");

                    b.Property<string>("ScriptContent")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<int>("StatusAtCreation")
                        .HasColumnType("integer");

                    b.Property<int>("VersionNumber")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    // Unique per parser: version 3 may exist once for each parser, so adding
                    // another version 3 for the same parser is rejected.
                    b.HasIndex("ParserId", "VersionNumber")
                        .IsUnique();

                    b.ToTable("StatementParserVersions", (string)null);
                });

            // Uploaded statement for an account. AccountId has no foreign key. EndingBalance is a
            // required complex Money and BeginningBalance an optional owned Money added below. Its
            // Lines cascade on delete.
            modelBuilder.Entity("RenlaRa.Domain.Statements.Statement", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<Guid>("AccountId")
                        .HasColumnType("uuid");

                    b.Property<string>("ContentHash")
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)");

                    b.Property<string>("ContentType")
                        .IsRequired()
                        .HasMaxLength(255)
                        .HasColumnType("character varying(255)");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("FileName")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<bool>("IsParsed")
                        .HasColumnType("boolean");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int>("ParsedLineCount")
                        .HasColumnType("integer");

                    b.Property<DateOnly>("PeriodEnd")
                        .HasColumnType("date");

                    b.Property<DateOnly>("PeriodStart")
                        .HasColumnType("date");

                    b.Property<string>("SourceUrl")
                        .HasMaxLength(2000)
                        .HasColumnType("character varying(2000)");

                    b.Property<string>("StoragePath")
                        .IsRequired()
                        .HasMaxLength(1000)
                        .HasColumnType("character varying(1000)");

                    b.Property<DateTime>("UploadedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    b.ComplexProperty(typeof(Dictionary<string, object>), "EndingBalance", "RenlaRa.Domain.Statements.Statement.EndingBalance#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("numeric(18,2)")
                                .HasColumnName("EndingBalance");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("EndingBalanceCurrency");
                        });

                    b.HasKey("Id");

                    // The (AccountId, PeriodEnd) index is not unique, so two statements for one
                    // account may end on the same day.
                    b.HasIndex("AccountId", "PeriodEnd");

                    b.ToTable("Statements", (string)null);
                });

            // Settings for fetching statements from a page for one account, deleted along with the
            // account.
            modelBuilder.Entity("RenlaRa.Domain.Statements.StatementFetchProfile", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<Guid>("AccountId")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("DateFormat")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("DateTextSelector")
                        .HasMaxLength(1000)
                        .HasColumnType("character varying(1000)");

                    b.Property<string>("FailureReason")
                        .HasMaxLength(2000)
                        .HasColumnType("character varying(2000)");

                    b.Property<bool>("IsActive")
                        .HasColumnType("boolean");

                    b.Property<DateTime?>("LastFailedFetch")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime?>("LastSuccessfulFetch")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Notes")
                        .HasMaxLength(4000)
                        .HasColumnType("character varying(4000)");

                    b.Property<string>("StatementLinkSelector")
                        .HasMaxLength(1000)
                        .HasColumnType("character varying(1000)");

                    b.Property<string>("StatementsPageUrl")
                        .IsRequired()
                        .HasMaxLength(2000)
                        .HasColumnType("character varying(2000)");

                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    // Unique: each account has at most one fetch profile, so even though the
                    // relationship is declared with WithMany, it behaves as one-to-one.
                    b.HasIndex("AccountId")
                        .IsUnique();

                    b.ToTable("StatementFetchProfiles", (string)null);
                });

            // One parsed line of a statement, deleted with it. Amount keeps two places and Date is
            // a plain date. LineNumber has no unique index.
            modelBuilder.Entity("RenlaRa.Domain.Statements.StatementLine", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<decimal>("Amount")
                        .HasPrecision(18, 2)
                        .HasColumnType("numeric(18,2)");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateOnly>("Date")
                        .HasColumnType("date");

                    b.Property<string>("Description")
                        .IsRequired()
                        .HasMaxLength(1000)
                        .HasColumnType("character varying(1000)");

                    b.Property<bool>("IsInstallment")
                        .HasColumnType("boolean");

                    b.Property<int>("LineNumber")
                        .HasColumnType("integer");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("RawLine")
                        .HasColumnType("text");

                    b.Property<Guid>("StatementId")
                        .HasColumnType("uuid");

                    b.Property<string>("TransactionType")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.HasKey("Id");

                    b.HasIndex("StatementId");

                    b.ToTable("StatementLines", (string)null);
                });

            // Recurring payment pattern detected on an account, deleted along with the account.
            // CategoryId is an unchecked nullable uuid. The three flag columns default to false in
            // the database.
            modelBuilder.Entity("RenlaRa.Domain.Subscriptions.DetectedSubscription", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid")
                        .HasColumnName("Id");

                    b.Property<Guid>("AccountId")
                        .HasColumnType("uuid");

                    // AmountVariance keeps four decimal places, so 0.12345 is stored as 0.1235.
                    b.Property<decimal>("AmountVariance")
                        .HasPrecision(18, 4)
                        .HasColumnType("numeric(18,4)");

                    b.Property<int>("AverageIntervalDays")
                        .HasColumnType("integer");

                    b.Property<Guid?>("CategoryId")
                        .HasColumnType("uuid");

                    // numeric(5,4) allows up to 9.9999 with four places, so a score of 0.87654 is
                    // stored as 0.8765, and any score of 10 or more overflows.
                    b.Property<decimal>("ConfidenceScore")
                        .HasPrecision(5, 4)
                        .HasColumnType("numeric(5,4)");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateOnly>("FirstSeenDate")
                        .HasColumnType("date");

                    b.Property<int>("Frequency")
                        .HasColumnType("integer");

                    b.Property<bool>("IsBusiness")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("boolean")
                        .HasDefaultValue(false);

                    b.Property<bool>("IsPayeeUserEdited")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("boolean")
                        .HasDefaultValue(false);

                    b.Property<bool>("IsVariableAmount")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("boolean")
                        .HasDefaultValue(false);

                    b.Property<DateTime>("LastDetectionRun")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateOnly>("LastSeenDate")
                        .HasColumnType("date");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateOnly>("NextExpectedDate")
                        .HasColumnType("date");

                    b.Property<int>("OccurrenceCount")
                        .HasColumnType("integer");

                    b.Property<string>("PayeeName")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<string>("RawPayeeName")
                        .HasMaxLength(1000)
                        .HasColumnType("character varying(1000)");

                    b.Property<int>("Status")
                        .HasColumnType("integer");

                    b.Property<int>("Version")
                        .IsConcurrencyToken()
                        .HasColumnType("integer");

                    // The Money amount goes to Amount and its currency to CurrencyCode, as on
                    // Transactions.
                    b.ComplexProperty(typeof(Dictionary<string, object>), "Amount", "RenlaRa.Domain.Subscriptions.DetectedSubscription.Amount#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("numeric(18,2)")
                                .HasColumnName("Amount");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("CurrencyCode");
                        });

                    b.HasKey("Id");

                    b.HasIndex("AccountId");

                    b.HasIndex("Status");

                    // Explicitly named non-unique index. It leads with PayeeName, so it serves
                    // lookups by payee with or without an account.
                    b.HasIndex("PayeeName", "AccountId")
                        .HasDatabaseName("IX_DetectedSubscriptions_PayeeName_AccountId");

                    b.ToTable("DetectedSubscriptions", (string)null);
                });

            // Links a category to an integer ScheduleCLine code. CategoryId is not a foreign key,
            // so deleting a category leaves its mapping row.
            modelBuilder.Entity("RenlaRa.Domain.Tax.CategoryScheduleCMapping", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<Guid>("CategoryId")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<bool>("IsUserDefined")
                        .HasColumnType("boolean");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Notes")
                        .HasMaxLength(2000)
                        .HasColumnType("character varying(2000)");

                    b.Property<int>("ScheduleCLine")
                        .HasColumnType("integer");

                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    // Unique: each category has at most one mapping, and a second mapping for the
                    // same CategoryId is rejected.
                    b.HasIndex("CategoryId")
                        .IsUnique();

                    b.ToTable("CategoryScheduleCMappings", (string)null);
                });

            // Summary of one recategorization run with its counters. Its snapshots cascade on
            // delete. Version is a concurrency token.
            modelBuilder.Entity("RenlaRa.Domain.Transactions.RecategorizationRun", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid")
                        .HasColumnName("Id");

                    b.Property<int>("AmazonMatchedCount")
                        .HasColumnType("integer");

                    b.Property<int>("ChangedCount")
                        .HasColumnType("integer");

                    b.Property<DateTime?>("CompletedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int>("ConflictCount")
                        .HasColumnType("integer");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<bool>("IsReverted")
                        .HasColumnType("boolean");

                    b.Property<int>("MajorityCount")
                        .HasColumnType("integer");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    // ProvidersUsed is required text of up to 500 characters, so an empty list
                    // must still be written as a non-null string.
                    b.Property<string>("ProvidersUsed")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<DateTime?>("RevertedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<DateTime>("StartedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int>("TotalPayeeGroups")
                        .HasColumnType("integer");

                    b.Property<int>("TotalTransactions")
                        .HasColumnType("integer");

                    b.Property<int>("UnanimousCount")
                        .HasColumnType("integer");

                    b.Property<int>("UserResolvedCount")
                        .HasColumnType("integer");

                    b.Property<int>("Version")
                        .IsConcurrencyToken()
                        .HasColumnType("integer");

                    b.HasKey("Id");

                    b.HasIndex("IsReverted");

                    // StartedAt is indexed in descending order. IsReverted has a separate index
                    // for filtering runs by that flag.
                    b.HasIndex("StartedAt")
                        .IsDescending();

                    b.ToTable("RecategorizationRuns", (string)null);
                });

            // Per-transaction before and after record of a run, deleted with the run.
            // TransactionId is indexed but not a foreign key, so the snapshot survives deletion of
            // the transaction.
            modelBuilder.Entity("RenlaRa.Domain.Transactions.RecategorizationSnapshot", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<string>("ConsensusDetails")
                        .HasColumnType("text");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<bool>("HadSplits")
                        .HasColumnType("boolean");

                    b.Property<bool>("IsAmazonMatch")
                        .HasColumnType("boolean");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("NewCategoryId")
                        .HasColumnType("uuid");

                    b.Property<string>("NewCategoryMethod")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    // NewConfidence and PreviousConfidence keep four decimal places, up to
                    // 99999.9999, so 0.912345 is stored as 0.9123.
                    b.Property<decimal?>("NewConfidence")
                        .HasPrecision(9, 4)
                        .HasColumnType("numeric(9,4)");

                    b.Property<Guid?>("PreviousCategoryId")
                        .HasColumnType("uuid");

                    b.Property<string>("PreviousCategoryMethod")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<int>("PreviousCategorySource")
                        .HasColumnType("integer");

                    b.Property<decimal?>("PreviousConfidence")
                        .HasPrecision(9, 4)
                        .HasColumnType("numeric(9,4)");

                    b.Property<string>("PreviousSplitsJson")
                        .HasColumnType("text");

                    b.Property<Guid>("RunId")
                        .HasColumnType("uuid");

                    b.Property<Guid>("TransactionId")
                        .HasColumnType("uuid");

                    b.Property<bool>("WasReverted")
                        .HasColumnType("boolean");

                    b.HasKey("Id");

                    b.HasIndex("RunId");

                    b.HasIndex("TransactionId");

                    b.ToTable("RecategorizationSnapshots", (string)null);
                });

            // Central ledger row. AccountId is its only foreign key. CategoryId, PayeeId,
            // VendorId, SecurityId, AmazonOrderId, TransferPairId and the other id columns are
            // plain uuids. Amount is a required Money whose currency column is CurrencyCode.
            // Commission, OriginalAmount and PricePerShare are optional owned Money values below.
            modelBuilder.Entity("RenlaRa.Domain.Transactions.Transaction", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid")
                        .HasColumnName("Id");

                    b.Property<Guid>("AccountId")
                        .HasColumnType("uuid");

                    // Properties spelled Ai… map to columns spelled AI…. Npgsql quotes
                    // identifiers, so raw SQL must use "AIConfidenceScore" exactly. The type is
                    // numeric with no scale, so scores are kept exactly as sent.
                    b.Property<decimal?>("AiConfidenceScore")
                        .HasColumnType("numeric")
                        .HasColumnName("AIConfidenceScore");

                    b.Property<string>("AiProviderName")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)")
                        .HasColumnName("AIProviderName");

                    b.Property<Guid?>("AiSuggestedCategoryId")
                        .HasColumnType("uuid")
                        .HasColumnName("AISuggestedCategoryId");

                    b.Property<string>("AiSuggestedCategoryName")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)")
                        .HasColumnName("AISuggestedCategoryName");

                    b.Property<string>("AiSuggestedParentCategoryName")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)")
                        .HasColumnName("AISuggestedParentCategoryName");

                    b.Property<Guid?>("AmazonOrderId")
                        .HasColumnType("uuid");

                    b.Property<Guid?>("BusinessId")
                        .HasColumnType("uuid");

                    b.Property<decimal?>("BusinessPortion")
                        .HasPrecision(18, 2)
                        .HasColumnType("numeric(18,2)");

                    b.Property<int>("BusinessType")
                        .HasColumnType("integer");

                    // CategoryConfidence is also unconstrained numeric, stored without rounding.
                    b.Property<decimal?>("CategoryConfidence")
                        .HasColumnType("numeric");

                    b.Property<Guid?>("CategoryId")
                        .HasColumnType("uuid");

                    b.Property<string>("CategoryMethod")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    // Database default 0, filled whenever EF leaves the column out of an INSERT
                    // because the property still holds 0.
                    b.Property<int>("CategorySource")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasDefaultValue(0);

                    b.Property<string>("CheckNumber")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<DateOnly?>("ClearedDate")
                        .HasColumnType("date");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    // Date is a required plain date, while PostDate and ClearedDate are nullable
                    // dates.
                    b.Property<DateOnly>("Date")
                        .HasColumnType("date");

                    b.Property<string>("ExternalTransactionId")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<string>("ImportId")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("ImportSource")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<DateTime?>("ImportedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int?>("InvestmentAction")
                        .HasColumnType("integer");

                    b.Property<bool>("IsBankPending")
                        .HasColumnType("boolean");

                    b.Property<Guid?>("LinkedAccountId")
                        .HasColumnType("uuid");

                    b.Property<int?>("MatchConfidencePercent")
                        .HasColumnType("integer");

                    b.Property<string>("MatchReason")
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<string>("MatchType")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<Guid?>("MatchedToTransactionId")
                        .HasColumnType("uuid");

                    b.Property<string>("Memo")
                        .HasMaxLength(2000)
                        .HasColumnType("character varying(2000)");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    // PayeeDisplayName and PayeeOriginalName are both required, so every
                    // transaction needs some payee text, even an empty string.
                    b.Property<string>("PayeeDisplayName")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<Guid?>("PayeeId")
                        .HasColumnType("uuid");

                    b.Property<string>("PayeeOriginalName")
                        .IsRequired()
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<string>("PlaidCategory")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<DateOnly?>("PostDate")
                        .HasColumnType("date");

                    b.Property<DateTime?>("ProcessedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("RecurringId")
                        .HasColumnType("uuid");

                    b.Property<string>("Reference")
                        .HasMaxLength(100)
                        .HasColumnType("character varying(100)");

                    b.Property<Guid?>("SecurityId")
                        .HasColumnType("uuid");

                    // Shares keeps eight decimal places, matching Holding.Shares.
                    b.Property<decimal?>("Shares")
                        .HasPrecision(18, 8)
                        .HasColumnType("numeric(18,8)");

                    b.Property<int>("Status")
                        .HasColumnType("integer");

                    b.Property<int>("TransactionCode")
                        .HasColumnType("integer");

                    b.Property<Guid?>("TransferPairId")
                        .HasColumnType("uuid");

                    b.Property<Guid?>("VendorId")
                        .HasColumnType("uuid");

                    // Concurrency token on Version, so a stale edit of a transaction fails with
                    // DbUpdateConcurrencyException.
                    b.Property<int>("Version")
                        .IsConcurrencyToken()
                        .HasColumnType("integer");

                    b.ComplexProperty(typeof(Dictionary<string, object>), "Amount", "RenlaRa.Domain.Transactions.Transaction.Amount#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("numeric(18,2)")
                                .HasColumnName("Amount");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("CurrencyCode");
                        });

                    b.HasKey("Id");

                    b.HasIndex("AccountId");

                    b.HasIndex("BusinessType");

                    b.HasIndex("CategoryId");

                    b.HasIndex("Date");

                    b.HasIndex("SecurityId");

                    b.HasIndex("Status");

                    b.HasIndex("AccountId", "Date");

                    // Partial unique index, built only over rows with an ImportId. Two manual
                    // transactions with a null ImportId in one account are both fine. A second
                    // import with ImportId "X" in the same account is rejected, while "X" in
                    // another account is accepted.
                    b.HasIndex("AccountId", "ImportId")
                        .IsUnique()
                        .HasFilter("\"ImportId\" IS NOT NULL");

                    b.HasIndex("AccountId", "SecurityId");

                    // Partial, non-unique index for looking up bank-synced rows by linked account
                    // and external id. Rows missing either value are left out of it.
                    b.HasIndex("LinkedAccountId", "ExternalTransactionId")
                        .HasDatabaseName("IX_Transaction_BankSync")
                        .HasFilter("\"LinkedAccountId\" IS NOT NULL AND \"ExternalTransactionId\" IS NOT NULL");

                    // Serves queries that filter by account, then status, then category. Its
                    // leading columns also match the (AccountId, Date)-free filters on account and
                    // status.
                    b.HasIndex("AccountId", "Status", "CategoryId")
                        .HasDatabaseName("IX_Transactions_AccountId_Status_CategoryId");

                    b.ToTable("Transactions", (string)null);
                });

            // A split of a transaction, deleted with it. CategoryId is required here, though not a
            // foreign key. The Amount Money uses Amount and CurrencyCode, and nothing checks
            // splits against the parent's amount.
            modelBuilder.Entity("RenlaRa.Domain.Transactions.TransactionSplit", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid")
                        .HasColumnName("Id");

                    b.Property<decimal?>("BusinessPortion")
                        .HasPrecision(18, 2)
                        .HasColumnType("numeric(18,2)");

                    b.Property<int>("BusinessType")
                        .HasColumnType("integer");

                    b.Property<Guid>("CategoryId")
                        .HasColumnType("uuid");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<int>("DisplayOrder")
                        .HasColumnType("integer");

                    b.Property<string>("Memo")
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid>("TransactionId")
                        .HasColumnType("uuid");

                    b.ComplexProperty(typeof(Dictionary<string, object>), "Amount", "RenlaRa.Domain.Transactions.TransactionSplit.Amount#Money", b1 =>
                        {
                            b1.IsRequired();

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("numeric(18,2)")
                                .HasColumnName("Amount");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("CurrencyCode");
                        });

                    b.HasKey("Id");

                    b.HasIndex("CategoryId");

                    b.HasIndex("TransactionId");

                    b.ToTable("TransactionSplits", (string)null);
                });

            // Vendor record with an owned Address added below. EncryptedTaxId is nullable text of
            // up to 500 characters. Is1099Eligible and IsActive are plain flags without database
            // defaults.
            modelBuilder.Entity("RenlaRa.Domain.Vendors.Vendor", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<string>("AccountNumber")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<string>("ContactName")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<DateTime>("CreatedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<Guid?>("DefaultCategoryId")
                        .HasColumnType("uuid");

                    b.Property<int?>("DefaultPaymentMethod")
                        .HasColumnType("integer");

                    b.Property<string>("Email")
                        .HasMaxLength(255)
                        .HasColumnType("character varying(255)");

                    b.Property<string>("EncryptedTaxId")
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.Property<bool>("Is1099Eligible")
                        .HasColumnType("boolean");

                    b.Property<bool>("IsActive")
                        .HasColumnType("boolean");

                    b.Property<DateTime>("ModifiedAt")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("Notes")
                        .HasMaxLength(4000)
                        .HasColumnType("character varying(4000)");

                    b.Property<string>("Phone")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<int?>("TaxIdType")
                        .HasColumnType("integer");

                    b.Property<int>("Version")
                        .HasColumnType("integer");

                    b.Property<string>("Website")
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    b.HasKey("Id");

                    b.HasIndex("Name");

                    b.ToTable("Vendors", (string)null);
                });

            // Application log entry stored in the AppLogs table. Message and Level are required.
            // Exception, MessageTemplate and Properties are unbounded nullable text.
            modelBuilder.Entity("RenlaRa.Infrastructure.Data.DataModels.AppLogEntry", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uuid");

                    b.Property<string>("AppVersion")
                        .HasMaxLength(50)
                        .HasColumnType("character varying(50)");

                    b.Property<string>("Exception")
                        .HasColumnType("text");

                    b.Property<string>("Level")
                        .IsRequired()
                        .HasMaxLength(20)
                        .HasColumnType("character varying(20)");

                    b.Property<string>("MachineName")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.Property<string>("Message")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("MessageTemplate")
                        .HasColumnType("text");

                    b.Property<int?>("ProcessId")
                        .HasColumnType("integer");

                    b.Property<string>("Properties")
                        .HasColumnType("text");

                    b.Property<string>("SourceContext")
                        .HasMaxLength(500)
                        .HasColumnType("character varying(500)");

                    // DateTimeOffset into timestamp with time zone: PostgreSQL stores only the
                    // instant, so a value written at +02:00 reads back as the same moment in UTC,
                    // and the original offset is lost.
                    b.Property<DateTimeOffset>("Timestamp")
                        .HasColumnType("timestamp with time zone");

                    b.Property<string>("UserName")
                        .HasMaxLength(200)
                        .HasColumnType("character varying(200)");

                    b.HasKey("Id");

                    b.HasIndex("MachineName");

                    b.HasIndex("Timestamp");

                    b.ToTable("AppLogs", (string)null);
                });

            // Join rows between transactions and tags with composite key (TransactionId, TagId).
            // No foreign keys are declared for either column, so the database does not tie these
            // rows to Transactions or Tags.
            modelBuilder.Entity("RenlaRa.Infrastructure.Data.DataModels.TransactionTag", b =>
                {
                    b.Property<Guid>("TransactionId")
                        .HasColumnType("uuid");

                    b.Property<Guid>("TagId")
                        .HasColumnType("uuid");

                    b.HasKey("TransactionId", "TagId");

                    // The key's index leads with TransactionId, so this separate index serves
                    // finding every transaction carrying one tag.
                    b.HasIndex("TagId");

                    b.ToTable("TransactionTags", (string)null);
                });

            // Opening Account again by name returns the entity defined above, so this block adds
            // to it. AccountNumber and Institution are owned types split into the Accounts table,
            // and their fields become extra columns of the same row.
            modelBuilder.Entity("RenlaRa.Domain.Accounts.Account", b =>
                {
                    // LastFourDigits and MaskedNumber go to AccountNumberLastFour and
                    // AccountNumberMasked. The navigation is not marked required, so an account
                    // whose owned columns are all null reads back with AccountNumber null.
                    b.OwnsOne("RenlaRa.Domain.Accounts.AccountNumber", "AccountNumber", b1 =>
                        {
                            // Key of the owned type. Because the owned type shares the Accounts
                            // table and its key, this is the account's Id column rather than an
                            // extra column.
                            b1.Property<Guid>("AccountId")
                                .HasColumnType("uuid");

                            b1.Property<string>("LastFourDigits")
                                .IsRequired()
                                .HasMaxLength(4)
                                .HasColumnType("character varying(4)")
                                .HasColumnName("AccountNumberLastFour");

                            b1.Property<string>("MaskedNumber")
                                .IsRequired()
                                .HasMaxLength(50)
                                .HasColumnType("character varying(50)")
                                .HasColumnName("AccountNumberMasked");

                            b1.HasKey("AccountId");

                            // Naming the owner's table puts the owned columns in Accounts instead
                            // of in a table of their own.
                            b1.ToTable("Accounts");

                            // The owned key doubles as the foreign key to the owner, which makes
                            // the pair one-to-one: an account has at most one AccountNumber.
                            b1.WithOwner()
                                .HasForeignKey("AccountId");
                        });

                    // Institution's four fields become the InstitutionName, InstitutionPhone,
                    // InstitutionRoutingNumber and InstitutionWebsite columns. Name is required
                    // within the owned value, and the value as a whole is optional.
                    b.OwnsOne("RenlaRa.Domain.Accounts.Institution", "Institution", b1 =>
                        {
                            b1.Property<Guid>("AccountId")
                                .HasColumnType("uuid");

                            b1.Property<string>("Name")
                                .IsRequired()
                                .HasMaxLength(200)
                                .HasColumnType("character varying(200)")
                                .HasColumnName("InstitutionName");

                            b1.Property<string>("Phone")
                                .HasMaxLength(50)
                                .HasColumnType("character varying(50)")
                                .HasColumnName("InstitutionPhone");

                            b1.Property<string>("RoutingNumber")
                                .HasMaxLength(20)
                                .HasColumnType("character varying(20)")
                                .HasColumnName("InstitutionRoutingNumber");

                            b1.Property<string>("Website")
                                .HasMaxLength(500)
                                .HasColumnType("character varying(500)")
                                .HasColumnName("InstitutionWebsite");

                            b1.HasKey("AccountId");

                            b1.ToTable("Accounts");

                            b1.WithOwner()
                                .HasForeignKey("AccountId");
                        });

                    // Registers both owned navigations. Neither is marked IsRequired, so both may
                    // be absent on a loaded account.
                    b.Navigation("AccountNumber");

                    b.Navigation("Institution");
                });

            // Both sides of the join cascade: deleting an AmazonCharge or an AmazonOrder removes
            // its join rows, and the other side's rows stay. Only the charge side has a
            // collection, ChargeOrders. WithMany() with no name means AmazonOrder has no
            // navigation back to the join rows.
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

            modelBuilder.Entity("RenlaRa.Domain.Amazon.AmazonInvoice", b =>
                {
                    // A null navigation name means neither class holds a reference for this link.
                    // Deleting a capture removes its invoices and, through the next relationship,
                    // their items.
                    b.HasOne("RenlaRa.Domain.Amazon.AmazonCapture", null)
                        .WithMany()
                        .HasForeignKey("CaptureId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("RenlaRa.Domain.Amazon.AmazonInvoiceItem", b =>
                {
                    // Items is the invoice's collection of AmazonInvoiceItem rows. The cascade
                    // removes them with their invoice.
                    b.HasOne("RenlaRa.Domain.Amazon.AmazonInvoice", null)
                        .WithMany("Items")
                        .HasForeignKey("InvoiceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("RenlaRa.Domain.Amazon.AmazonOrderItem", b =>
                {
                    // The order's Items collection. Deleting an AmazonOrder removes its items here
                    // and its join rows through AmazonChargeOrder above.
                    b.HasOne("RenlaRa.Domain.Amazon.AmazonOrder", null)
                        .WithMany("Items")
                        .HasForeignKey("OrderId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("RenlaRa.Domain.Attachments.AttachmentLink", b =>
                {
                    // Links is the attachment's collection. Deleting an attachment removes every
                    // link to it, while the entities those links named are untouched.
                    b.HasOne("RenlaRa.Domain.Attachments.Attachment", null)
                        .WithMany("Links")
                        .HasForeignKey("AttachmentId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("RenlaRa.Domain.Banking.LinkedBankAccount", b =>
                {
                    // Connection is the navigation from a linked account to its BankConnection,
                    // and LinkedAccounts the collection back. The cascade removes linked accounts
                    // when their connection is deleted.
                    b.HasOne("RenlaRa.Domain.Banking.BankConnection", "Connection")
                        .WithMany("LinkedAccounts")
                        .HasForeignKey("ConnectionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Connection");
                });

            modelBuilder.Entity("RenlaRa.Domain.Banking.PendingBankTransaction", b =>
                {
                    // The last link in the chain BankConnection → LinkedBankAccount →
                    // PendingBankTransaction, so deleting one connection removes rows at all three
                    // levels. LinkedBankAccount has no collection of pending rows, since
                    // WithMany() is unnamed.
                    b.HasOne("RenlaRa.Domain.Banking.LinkedBankAccount", "LinkedAccount")
                        .WithMany()
                        .HasForeignKey("LinkedAccountId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("LinkedAccount");
                });

            modelBuilder.Entity("RenlaRa.Domain.Billing.BillPayment", b =>
                {
                    // The reminder's Payments collection. Deleting a BillReminder deletes its
                    // payment history with it.
                    b.HasOne("RenlaRa.Domain.Billing.BillReminder", null)
                        .WithMany("Payments")
                        .HasForeignKey("BillReminderId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("RenlaRa.Domain.Budgeting.BudgetCategory", b =>
                {
                    // Deleting a Budget removes all its BudgetCategory rows, reached through its
                    // Categories collection.
                    b.HasOne("RenlaRa.Domain.Budgeting.Budget", null)
                        .WithMany("Categories")
                        .HasForeignKey("BudgetId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("RenlaRa.Domain.Categorization.PayeePattern", b =>
                {
                    // Deleting a PayeeMaster removes its PayeePattern rows. Transactions with that
                    // PayeeId keep the id, since that column has no foreign key.
                    b.HasOne("RenlaRa.Domain.Categorization.PayeeMaster", null)
                        .WithMany("Patterns")
                        .HasForeignKey("PayeeMasterId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("RenlaRa.Domain.Chat.ChatMessage", b =>
                {
                    // Deleting a ChatSession removes its messages, and the Messages collection
                    // lists them on the session.
                    b.HasOne("RenlaRa.Domain.Chat.ChatSession", null)
                        .WithMany("Messages")
                        .HasForeignKey("SessionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            // Two owned instances of the same Address type, kept apart by column prefixes Billing
            // and Shipping, both stored in the Customers row.
            modelBuilder.Entity("RenlaRa.Domain.Customers.Customer", b =>
                {
                    // Each field maps to a Billing-prefixed column, so City becomes BillingCity.
                    b.OwnsOne("RenlaRa.Domain.Customers.Address", "BillingAddress", b1 =>
                        {
                            b1.Property<Guid>("CustomerId")
                                .HasColumnType("uuid");

                            b1.Property<string>("City")
                                .IsRequired()
                                .HasMaxLength(100)
                                .HasColumnType("character varying(100)")
                                .HasColumnName("BillingCity");

                            b1.Property<string>("Country")
                                .IsRequired()
                                .HasMaxLength(50)
                                .HasColumnType("character varying(50)")
                                .HasColumnName("BillingCountry");

                            b1.Property<string>("Line1")
                                .IsRequired()
                                .HasMaxLength(200)
                                .HasColumnType("character varying(200)")
                                .HasColumnName("BillingLine1");

                            b1.Property<string>("Line2")
                                .HasMaxLength(200)
                                .HasColumnType("character varying(200)")
                                .HasColumnName("BillingLine2");

                            b1.Property<string>("PostalCode")
                                .IsRequired()
                                .HasMaxLength(20)
                                .HasColumnType("character varying(20)")
                                .HasColumnName("BillingPostalCode");

                            b1.Property<string>("State")
                                .IsRequired()
                                .HasMaxLength(50)
                                .HasColumnType("character varying(50)")
                                .HasColumnName("BillingState");

                            b1.HasKey("CustomerId");

                            b1.ToTable("Customers");

                            b1.WithOwner()
                                .HasForeignKey("CustomerId");
                        });

                    // Same Address type again with Shipping-prefixed columns. Its values are
                    // stored separately even when ShippingAddressSameAsBilling is true, since the
                    // schema does not link them.
                    b.OwnsOne("RenlaRa.Domain.Customers.Address", "ShippingAddress", b1 =>
                        {
                            b1.Property<Guid>("CustomerId")
                                .HasColumnType("uuid");

                            b1.Property<string>("City")
                                .IsRequired()
                                .HasMaxLength(100)
                                .HasColumnType("character varying(100)")
                                .HasColumnName("ShippingCity");

                            b1.Property<string>("Country")
                                .IsRequired()
                                .HasMaxLength(50)
                                .HasColumnType("character varying(50)")
                                .HasColumnName("ShippingCountry");

                            b1.Property<string>("Line1")
                                .IsRequired()
                                .HasMaxLength(200)
                                .HasColumnType("character varying(200)")
                                .HasColumnName("ShippingLine1");

                            b1.Property<string>("Line2")
                                .HasMaxLength(200)
                                .HasColumnType("character varying(200)")
                                .HasColumnName("ShippingLine2");

                            b1.Property<string>("PostalCode")
                                .IsRequired()
                                .HasMaxLength(20)
                                .HasColumnType("character varying(20)")
                                .HasColumnName("ShippingPostalCode");

                            b1.Property<string>("State")
                                .IsRequired()
                                .HasMaxLength(50)
                                .HasColumnType("character varying(50)")
                                .HasColumnName("ShippingState");

                            b1.HasKey("CustomerId");

                            b1.ToTable("Customers");

                            b1.WithOwner()
                                .HasForeignKey("CustomerId");
                        });

                    // Neither address navigation is marked required, so a customer may have no
                    // billing or shipping address, and each reads back as null when its columns
                    // are all null.
                    b.Navigation("BillingAddress");

                    b.Navigation("ShippingAddress");
                });

            // Three kinds of configuration meet here: Security with Restrict, WalletConnection
            // with SetNull, and four owned Money values stored as columns of Holdings.
            modelBuilder.Entity("RenlaRa.Domain.Investments.Holding", b =>
                {
                    // Restrict: a security that any holding references cannot be deleted, and the
                    // delete fails with a foreign-key violation until those holdings are gone.
                    b.HasOne("RenlaRa.Domain.Investments.Security", "Security")
                        .WithMany()
                        .HasForeignKey("SecurityId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    // Optional foreign key, so WalletConnectionId may be null, and SetNull has a
                    // nullable column to clear. Because WalletConnections cascade from Accounts,
                    // deleting an account clears this column on holdings of its wallets while
                    // those holdings themselves remain.
                    b.HasOne("RenlaRa.Domain.Investments.WalletConnection", null)
                        .WithMany()
                        .HasForeignKey("WalletConnectionId")
                        .OnDelete(DeleteBehavior.SetNull);

                    // CostBasis goes to the CostBasis and CostBasisCurrency columns of Holdings,
                    // keyed by the holding's own Id.
                    b.OwnsOne("RenlaRa.Domain.Common.Money", "CostBasis", b1 =>
                        {
                            b1.Property<Guid>("HoldingId")
                                .HasColumnType("uuid");

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("numeric(18,2)")
                                .HasColumnName("CostBasis");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("CostBasisCurrency");

                            b1.HasKey("HoldingId");

                            b1.ToTable("Holdings");

                            b1.WithOwner()
                                .HasForeignKey("HoldingId");
                        });

                    // InstitutionValue, TotalRealizedGainLoss and VestedValue follow the same
                    // pattern, each with a <Name>Currency column beside the amount.
                    b.OwnsOne("RenlaRa.Domain.Common.Money", "InstitutionValue", b1 =>
                        {
                            b1.Property<Guid>("HoldingId")
                                .HasColumnType("uuid");

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("numeric(18,2)")
                                .HasColumnName("InstitutionValue");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("InstitutionValueCurrency");

                            b1.HasKey("HoldingId");

                            b1.ToTable("Holdings");

                            b1.WithOwner()
                                .HasForeignKey("HoldingId");
                        });

                    b.OwnsOne("RenlaRa.Domain.Common.Money", "TotalRealizedGainLoss", b1 =>
                        {
                            b1.Property<Guid>("HoldingId")
                                .HasColumnType("uuid");

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("numeric(18,2)")
                                .HasColumnName("TotalRealizedGainLoss");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("TotalRealizedGainLossCurrency");

                            b1.HasKey("HoldingId");

                            b1.ToTable("Holdings");

                            b1.WithOwner()
                                .HasForeignKey("HoldingId");
                        });

                    b.OwnsOne("RenlaRa.Domain.Common.Money", "VestedValue", b1 =>
                        {
                            b1.Property<Guid>("HoldingId")
                                .HasColumnType("uuid");

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("numeric(18,2)")
                                .HasColumnName("VestedValue");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("VestedValueCurrency");

                            b1.HasKey("HoldingId");

                            b1.ToTable("Holdings");

                            b1.WithOwner()
                                .HasForeignKey("HoldingId");
                        });

                    // CostBasis and TotalRealizedGainLoss are required, so their columns hold
                    // values on every holding row. InstitutionValue and VestedValue are optional
                    // and read back as null when their columns are null.
                    b.Navigation("CostBasis")
                        .IsRequired();

                    b.Navigation("InstitutionValue");

                    b.Navigation("Security");

                    b.Navigation("TotalRealizedGainLoss")
                        .IsRequired();

                    b.Navigation("VestedValue");
                });

            modelBuilder.Entity("RenlaRa.Domain.Investments.InvestmentTransaction", b =>
                {
                    // Optional Restrict foreign key: SecurityId may be null, but a security that
                    // any investment transaction references cannot be deleted.
                    b.HasOne("RenlaRa.Domain.Investments.Security", "Security")
                        .WithMany()
                        .HasForeignKey("SecurityId")
                        .OnDelete(DeleteBehavior.Restrict);

                    // Fees is an optional owned Money stored as Fees and FeesCurrency in the same
                    // row.
                    b.OwnsOne("RenlaRa.Domain.Common.Money", "Fees", b1 =>
                        {
                            b1.Property<Guid>("InvestmentTransactionId")
                                .HasColumnType("uuid");

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("numeric(18,2)")
                                .HasColumnName("Fees");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("FeesCurrency");

                            b1.HasKey("InvestmentTransactionId");

                            b1.ToTable("InvestmentTransactions");

                            b1.WithOwner()
                                .HasForeignKey("InvestmentTransactionId");
                        });

                    b.Navigation("Fees");

                    b.Navigation("Security");
                });

            modelBuilder.Entity("RenlaRa.Domain.Investments.LinkedBrokerAccount", b =>
                {
                    // Deleting a BrokerConnection removes its linked broker accounts through the
                    // LinkedAccounts collection.
                    b.HasOne("RenlaRa.Domain.Investments.BrokerConnection", "Connection")
                        .WithMany("LinkedAccounts")
                        .HasForeignKey("ConnectionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Connection");
                });

            modelBuilder.Entity("RenlaRa.Domain.Investments.PriceHistory", b =>
                {
                    // Cascade here, against Restrict from holdings and investment transactions.
                    // Deleting a security with only price history removes those rows, but a single
                    // holding or investment transaction that refers to it makes the delete fail.
                    b.HasOne("RenlaRa.Domain.Investments.Security", null)
                        .WithMany("PriceHistoryEntries")
                        .HasForeignKey("SecurityId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // The four prices keep eight decimal places, so 123.456789012 is stored as
                    // 123.45678901. Each has its own currency column.
                    b.OwnsOne("RenlaRa.Domain.Common.Money", "ClosePrice", b1 =>
                        {
                            b1.Property<Guid>("PriceHistoryId")
                                .HasColumnType("uuid");

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 8)
                                .HasColumnType("numeric(18,8)")
                                .HasColumnName("ClosePrice");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("ClosePriceCurrency");

                            b1.HasKey("PriceHistoryId");

                            b1.ToTable("PriceHistory");

                            b1.WithOwner()
                                .HasForeignKey("PriceHistoryId");
                        });

                    b.OwnsOne("RenlaRa.Domain.Common.Money", "HighPrice", b1 =>
                        {
                            b1.Property<Guid>("PriceHistoryId")
                                .HasColumnType("uuid");

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 8)
                                .HasColumnType("numeric(18,8)")
                                .HasColumnName("HighPrice");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("HighPriceCurrency");

                            b1.HasKey("PriceHistoryId");

                            b1.ToTable("PriceHistory");

                            b1.WithOwner()
                                .HasForeignKey("PriceHistoryId");
                        });

                    b.OwnsOne("RenlaRa.Domain.Common.Money", "LowPrice", b1 =>
                        {
                            b1.Property<Guid>("PriceHistoryId")
                                .HasColumnType("uuid");

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 8)
                                .HasColumnType("numeric(18,8)")
                                .HasColumnName("LowPrice");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("LowPriceCurrency");

                            b1.HasKey("PriceHistoryId");

                            b1.ToTable("PriceHistory");

                            b1.WithOwner()
                                .HasForeignKey("PriceHistoryId");
                        });

                    b.OwnsOne("RenlaRa.Domain.Common.Money", "OpenPrice", b1 =>
                        {
                            b1.Property<Guid>("PriceHistoryId")
                                .HasColumnType("uuid");

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 8)
                                .HasColumnType("numeric(18,8)")
                                .HasColumnName("OpenPrice");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("OpenPriceCurrency");

                            b1.HasKey("PriceHistoryId");

                            b1.ToTable("PriceHistory");

                            b1.WithOwner()
                                .HasForeignKey("PriceHistoryId");
                        });

                    // Only ClosePrice is required. High, low and open may be absent on a price
                    // row.
                    b.Navigation("ClosePrice")
                        .IsRequired();

                    b.Navigation("HighPrice");

                    b.Navigation("LowPrice");

                    b.Navigation("OpenPrice");
                });

            modelBuilder.Entity("RenlaRa.Domain.Investments.Security", b =>
                {
                    // LastPrice and PreviousClosePrice are optional owned Money values in the
                    // Securities row, each with eight decimal places.
                    b.OwnsOne("RenlaRa.Domain.Common.Money", "LastPrice", b1 =>
                        {
                            b1.Property<Guid>("SecurityId")
                                .HasColumnType("uuid");

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 8)
                                .HasColumnType("numeric(18,8)")
                                .HasColumnName("LastPrice");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("LastPriceCurrency");

                            b1.HasKey("SecurityId");

                            b1.ToTable("Securities");

                            b1.WithOwner()
                                .HasForeignKey("SecurityId");
                        });

                    b.OwnsOne("RenlaRa.Domain.Common.Money", "PreviousClosePrice", b1 =>
                        {
                            b1.Property<Guid>("SecurityId")
                                .HasColumnType("uuid");

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 8)
                                .HasColumnType("numeric(18,8)")
                                .HasColumnName("PreviousClosePrice");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("PreviousClosePriceCurrency");

                            b1.HasKey("SecurityId");

                            b1.ToTable("Securities");

                            b1.WithOwner()
                                .HasForeignKey("SecurityId");
                        });

                    b.Navigation("LastPrice");

                    b.Navigation("PreviousClosePrice");
                });

            modelBuilder.Entity("RenlaRa.Domain.Investments.WalletConnection", b =>
                {
                    // Cascade from Accounts: deleting an account removes its wallet connections.
                    // That in turn sets WalletConnectionId to null on holdings through the SetNull
                    // rule above.
                    b.HasOne("RenlaRa.Domain.Accounts.Account", null)
                        .WithMany()
                        .HasForeignKey("AccountId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("RenlaRa.Domain.Invoicing.Invoice", b =>
                {
                    // Restrict: a customer with any invoice cannot be deleted, and the attempt
                    // fails with a foreign-key violation.
                    b.HasOne("RenlaRa.Domain.Customers.Customer", null)
                        .WithMany()
                        .HasForeignKey("CustomerId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("RenlaRa.Domain.Invoicing.InvoiceActivity", b =>
                {
                    // Deleting an invoice removes its activity rows. Invoice has no collection for
                    // them, since WithMany() is unnamed.
                    b.HasOne("RenlaRa.Domain.Invoicing.Invoice", null)
                        .WithMany()
                        .HasForeignKey("InvoiceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("RenlaRa.Domain.Invoicing.InvoiceLineItem", b =>
                {
                    // The invoice's LineItems collection, removed with the invoice.
                    b.HasOne("RenlaRa.Domain.Invoicing.Invoice", null)
                        .WithMany("LineItems")
                        .HasForeignKey("InvoiceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("RenlaRa.Domain.Invoicing.InvoicePayment", b =>
                {
                    // The invoice's Payments collection, removed with the invoice. Transactions
                    // named by LinkedTransactionId stay.
                    b.HasOne("RenlaRa.Domain.Invoicing.Invoice", null)
                        .WithMany("Payments")
                        .HasForeignKey("InvoiceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("RenlaRa.Domain.Invoicing.RecurringInvoiceLineItem", b =>
                {
                    // The recurring invoice's TemplateLineItems collection, removed with it.
                    // ScheduledInvoiceSends carry no foreign key and stay.
                    b.HasOne("RenlaRa.Domain.Invoicing.RecurringInvoice", null)
                        .WithMany("TemplateLineItems")
                        .HasForeignKey("RecurringInvoiceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("RenlaRa.Domain.Marketplace.Settlement", b =>
                {
                    // CalculatedNet and RoundingVariance are owned Money stored as <Name> and
                    // <Name>Currency columns of Settlements, beside the five complex Money values.
                    b.OwnsOne("RenlaRa.Domain.Common.Money", "CalculatedNet", b1 =>
                        {
                            b1.Property<Guid>("SettlementId")
                                .HasColumnType("uuid");

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("numeric(18,2)")
                                .HasColumnName("CalculatedNet");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("CalculatedNetCurrency");

                            b1.HasKey("SettlementId");

                            b1.ToTable("Settlements");

                            b1.WithOwner()
                                .HasForeignKey("SettlementId");
                        });

                    b.OwnsOne("RenlaRa.Domain.Common.Money", "RoundingVariance", b1 =>
                        {
                            b1.Property<Guid>("SettlementId")
                                .HasColumnType("uuid");

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("numeric(18,2)")
                                .HasColumnName("RoundingVariance");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("RoundingVarianceCurrency");

                            b1.HasKey("SettlementId");

                            b1.ToTable("Settlements");

                            b1.WithOwner()
                                .HasForeignKey("SettlementId");
                        });

                    // CalculatedNet is required, while RoundingVariance is optional and reads back
                    // as null when its columns are null.
                    b.Navigation("CalculatedNet")
                        .IsRequired();

                    b.Navigation("RoundingVariance");
                });

            modelBuilder.Entity("RenlaRa.Domain.Marketplace.SettlementLine", b =>
                {
                    // Deleting a settlement removes its lines. Transactions they created stay,
                    // since CreatedTransactionId has no foreign key.
                    b.HasOne("RenlaRa.Domain.Marketplace.Settlement", null)
                        .WithMany("Lines")
                        .HasForeignKey("SettlementId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("RenlaRa.Domain.Mileage.MileageEntry", b =>
                {
                    // Restrict: deleting a vehicle that still has mileage entries fails with a
                    // foreign-key violation.
                    b.HasOne("RenlaRa.Domain.Mileage.Vehicle", null)
                        .WithMany()
                        .HasForeignKey("VehicleId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();
                });

            modelBuilder.Entity("RenlaRa.Domain.StatementExtractor.StatementParserVersion", b =>
                {
                    // Deleting a StatementParser removes all its versions through the Versions
                    // collection.
                    b.HasOne("RenlaRa.Domain.StatementExtractor.StatementParser", null)
                        .WithMany("Versions")
                        .HasForeignKey("ParserId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("RenlaRa.Domain.Statements.Statement", b =>
                {
                    // BeginningBalance is an optional owned Money, while EndingBalance is a
                    // required complex value, so a statement can lack a beginning balance but
                    // never an ending one.
                    b.OwnsOne("RenlaRa.Domain.Common.Money", "BeginningBalance", b1 =>
                        {
                            b1.Property<Guid>("StatementId")
                                .HasColumnType("uuid");

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("numeric(18,2)")
                                .HasColumnName("BeginningBalance");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("BeginningBalanceCurrency");

                            b1.HasKey("StatementId");

                            b1.ToTable("Statements");

                            b1.WithOwner()
                                .HasForeignKey("StatementId");
                        });

                    b.Navigation("BeginningBalance");
                });

            modelBuilder.Entity("RenlaRa.Domain.Statements.StatementFetchProfile", b =>
                {
                    // Deleting an account removes its fetch profile, of which the unique AccountId
                    // index allows at most one.
                    b.HasOne("RenlaRa.Domain.Accounts.Account", null)
                        .WithMany()
                        .HasForeignKey("AccountId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("RenlaRa.Domain.Statements.StatementLine", b =>
                {
                    // Deleting a statement removes its parsed lines through the Lines collection.
                    b.HasOne("RenlaRa.Domain.Statements.Statement", null)
                        .WithMany("Lines")
                        .HasForeignKey("StatementId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("RenlaRa.Domain.Subscriptions.DetectedSubscription", b =>
                {
                    // Deleting an account removes the subscriptions detected on it.
                    b.HasOne("RenlaRa.Domain.Accounts.Account", null)
                        .WithMany()
                        .HasForeignKey("AccountId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("RenlaRa.Domain.Transactions.RecategorizationSnapshot", b =>
                {
                    // Deleting a run removes its snapshots. RecategorizationRun has no collection
                    // for them, since WithMany() is unnamed.
                    b.HasOne("RenlaRa.Domain.Transactions.RecategorizationRun", null)
                        .WithMany()
                        .HasForeignKey("RunId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("RenlaRa.Domain.Transactions.Transaction", b =>
                {
                    // Deleting an Account deletes its Transactions and, through TransactionSplit's
                    // cascade below, their splits. Other tables holding a transaction id, such as
                    // snapshots, transfer links, pending bank rows and TransactionTags, have no
                    // foreign key to Transactions and keep their rows.
                    b.HasOne("RenlaRa.Domain.Accounts.Account", null)
                        .WithMany()
                        .HasForeignKey("AccountId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Commission, OriginalAmount and PricePerShare are optional owned Money values
                    // in the Transactions row. PricePerShare keeps eight decimal places, the other
                    // two keep two.
                    b.OwnsOne("RenlaRa.Domain.Common.Money", "Commission", b1 =>
                        {
                            b1.Property<Guid>("TransactionId")
                                .HasColumnType("uuid");

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("numeric(18,2)")
                                .HasColumnName("Commission");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("CommissionCurrency");

                            b1.HasKey("TransactionId");

                            b1.ToTable("Transactions");

                            b1.WithOwner()
                                .HasForeignKey("TransactionId");
                        });

                    b.OwnsOne("RenlaRa.Domain.Common.Money", "OriginalAmount", b1 =>
                        {
                            b1.Property<Guid>("TransactionId")
                                .HasColumnType("uuid");

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 2)
                                .HasColumnType("numeric(18,2)")
                                .HasColumnName("OriginalAmount");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
                                .HasColumnName("OriginalAmountCurrency");

                            b1.HasKey("TransactionId");

                            b1.ToTable("Transactions");

                            b1.WithOwner()
                                .HasForeignKey("TransactionId");
                        });

                    b.OwnsOne("RenlaRa.Domain.Common.Money", "PricePerShare", b1 =>
                        {
                            b1.Property<Guid>("TransactionId")
                                .HasColumnType("uuid");

                            b1.Property<decimal>("Amount")
                                .HasPrecision(18, 8)
                                .HasColumnType("numeric(18,8)")
                                .HasColumnName("PricePerShare");

                            b1.Property<string>("Currency")
                                .IsRequired()
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)")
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

            modelBuilder.Entity("RenlaRa.Domain.Transactions.TransactionSplit", b =>
                {
                    // The transaction's Splits collection. Deleting a transaction, directly or
                    // through its account, removes its splits.
                    b.HasOne("RenlaRa.Domain.Transactions.Transaction", null)
                        .WithMany("Splits")
                        .HasForeignKey("TransactionId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("RenlaRa.Domain.Vendors.Vendor", b =>
                {
                    // Vendor reuses the Customers Address type as one owned value with
                    // Address-prefixed columns, such as AddressCity, in the Vendors row. It is
                    // optional, so a vendor without an address reads back with Address null.
                    b.OwnsOne("RenlaRa.Domain.Customers.Address", "Address", b1 =>
                        {
                            b1.Property<Guid>("VendorId")
                                .HasColumnType("uuid");

                            b1.Property<string>("City")
                                .IsRequired()
                                .HasMaxLength(100)
                                .HasColumnType("character varying(100)")
                                .HasColumnName("AddressCity");

                            b1.Property<string>("Country")
                                .IsRequired()
                                .HasMaxLength(50)
                                .HasColumnType("character varying(50)")
                                .HasColumnName("AddressCountry");

                            b1.Property<string>("Line1")
                                .IsRequired()
                                .HasMaxLength(200)
                                .HasColumnType("character varying(200)")
                                .HasColumnName("AddressLine1");

                            b1.Property<string>("Line2")
                                .HasMaxLength(200)
                                .HasColumnType("character varying(200)")
                                .HasColumnName("AddressLine2");

                            b1.Property<string>("PostalCode")
                                .IsRequired()
                                .HasMaxLength(20)
                                .HasColumnType("character varying(20)")
                                .HasColumnName("AddressPostalCode");

                            b1.Property<string>("State")
                                .IsRequired()
                                .HasMaxLength(50)
                                .HasColumnType("character varying(50)")
                                .HasColumnName("AddressState");

                            b1.HasKey("VendorId");

                            b1.ToTable("Vendors");

                            b1.WithOwner()
                                .HasForeignKey("VendorId");
                        });

                    b.Navigation("Address");
                });

            // These closing blocks name the principal-side collection navigations that the
            // WithMany calls above declared, such as AmazonCharge.ChargeOrders. They add no
            // columns, keys or constraints.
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

            // Splits on Transaction is the collection matched by TransactionSplit's
            // WithMany("Splits") above.
            modelBuilder.Entity("RenlaRa.Domain.Transactions.Transaction", b =>
                {
                    b.Navigation("Splits");
                });
#pragma warning restore 612, 618
        }
    }
}
