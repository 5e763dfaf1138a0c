/*
 * Maps the transaction entity to the Transactions table, turning its money values, strongly typed
 * ids and enums into plain columns. The required Amount is a complex property. OriginalAmount,
 * PricePerShare and Commission are owned types whose columns sit in the same table under explicit
 * names. Each transaction belongs to an account and owns its splits, both with cascade delete,
 * while computed flags, tags and domain events stay out of the schema. Indexes cover common
 * account, date, status and category filters, plus filtered indexes for import deduplication and
 * bank sync lookups.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Entity Framework configuration for the <see cref="Transaction"/> entity.
/// </summary>
public class TransactionConfiguration : IEntityTypeConfiguration<Transaction>
{
    /// <inheritdoc />
    public void Configure(EntityTypeBuilder<Transaction> builder)
    {
        builder.ToTable("Transactions");

        builder.HasKey(t => t.Id);

        // The database never generates transaction ids, so the application must assign one before
        // the row is inserted.
        builder.Property(t => t.Id)
            .HasConversion(new Converters.TransactionIdConverter())
            .HasColumnName("Id")
            .ValueGeneratedNever();

        // The Account relationship further down also uses this column as its required foreign key.
        builder.Property(t => t.AccountId)
            .IsRequired()
            .HasConversion(new Converters.AccountIdConverter());

        builder.Property(t => t.Date)
            .IsRequired();

        builder.Property(t => t.PostDate);

        // A complex property has no key of its own and cannot be null, so every transaction
        // carries an amount and a currency. Precision 18,2 allows 16 digits before the decimal
        // point and 2 after it.
        builder.ComplexProperty(t => t.Amount, amt =>
        {
            amt.Property(m => m.Amount)
                .HasColumnName("Amount")
                .HasPrecision(18, 2)
                .IsRequired();
            // The column is capped at 3 characters, so whatever CurrencyConverter produces must
            // fit that length.
            amt.Property(m => m.Currency)
                .HasColumnName("CurrencyCode")
                .HasConversion<Converters.CurrencyConverter>()
                .HasMaxLength(3)
                .IsRequired();
        });

        // This is owned rather than complex so the whole value can be absent. Its columns live in
        // the Transactions table beside Amount and are not marked required.
        builder.OwnsOne(t => t.OriginalAmount, orig =>
        {
            orig.Property(m => m.Amount)
                .HasColumnName("OriginalAmount")
                .HasPrecision(18, 2);
            orig.Property(m => m.Currency)
                .HasColumnName("OriginalAmountCurrency")
                .HasConversion<Converters.CurrencyConverter>()
                .HasMaxLength(3);
        });

        builder.Property(t => t.PayeeOriginalName)
            .IsRequired()
            .HasMaxLength(500);

        builder.Property(t => t.PayeeDisplayName)
            .IsRequired()
            .HasMaxLength(500);

        // This id and the payee, category, business and recurring ids below are stored through
        // their own converters as plain columns. No relationship is declared for them in this
        // configuration.
        builder.Property(t => t.PayeeId)
            .HasConversion(new Converters.PayeeIdConverter());

        builder.Property(t => t.Memo)
            .HasMaxLength(2000);

        builder.Property(t => t.CheckNumber)
            .HasMaxLength(50);

        builder.Property(t => t.Reference)
            .HasMaxLength(100);

        // Enums are saved as their integer values, so renumbering members of these enums would
        // change the meaning of rows already stored.
        builder.Property(t => t.TransactionCode)
            .IsRequired()
            .HasConversion<int>();

        builder.Property(t => t.Status)
            .IsRequired()
            .HasConversion<int>();

        builder.Property(t => t.BusinessType)
            .IsRequired()
            .HasConversion<int>();

        builder.Property(t => t.BusinessPortion)
            .HasPrecision(18, 2);

        builder.Property(t => t.CategoryId)
            .HasConversion(new Converters.CategoryIdConverter());

        // The database default is CategorySource.None, stored as its integer value.
        builder.Property(t => t.CategorySource)
            .IsRequired()
            .HasConversion<int>()
            .HasDefaultValue(CategorySource.None);

        builder.Property(t => t.BusinessId)
            .HasConversion(new Converters.BusinessIdConverter());

        // A transfer points at its counterpart through another transaction id. This is held only
        // as a column, with no foreign key declared here.
        builder.Property(t => t.TransferPairId)
            .HasConversion(new Converters.TransactionIdConverter());

        builder.Property(t => t.RecurringId)
            .HasConversion(new Converters.RecurringTransactionIdConverter());

        // ImportId is part of the filtered unique index below. The same ImportId twice on one
        // account is rejected on save. Rows with a null ImportId are left out of that index, so
        // any number of them can share an account.
        builder.Property(t => t.ImportId)
            .HasMaxLength(200);

        builder.Property(t => t.ImportSource)
            .HasMaxLength(50);

        builder.Property(t => t.ImportedAt);

        // Bank sync rows are looked up by LinkedAccountId together with ExternalTransactionId
        // through the filtered index at the end. Rows missing either value are not in that index.
        builder.Property(t => t.LinkedAccountId)
            .HasConversion(new Converters.LinkedBankAccountIdConverter());

        builder.Property(t => t.ExternalTransactionId)
            .HasMaxLength(100);

        builder.Property(t => t.PlaidCategory)
            .HasMaxLength(200);

        builder.Property(t => t.IsBankPending);
        builder.Property(t => t.ProcessedAt);
        builder.Property(t => t.MatchConfidencePercent);

        builder.Property(t => t.MatchType)
            .HasMaxLength(50);

        builder.Property(t => t.MatchReason)
            .HasMaxLength(500);

        // Like TransferPairId, the matched transaction is kept as a bare transaction id column.
        builder.Property(t => t.MatchedToTransactionId)
            .HasConversion(new Converters.TransactionIdConverter());

        // Without HasColumnName, the columns would follow the property spelling Ai. The explicit
        // names keep AI in upper case for these AI fields.
        builder.Property(t => t.AiSuggestedCategoryId)
            .HasConversion(new Converters.CategoryIdConverter())
            .HasColumnName("AISuggestedCategoryId");

        builder.Property(t => t.AiConfidenceScore)
            .HasColumnName("AIConfidenceScore");

        builder.Property(t => t.AiSuggestedCategoryName)
            .HasMaxLength(200)
            .HasColumnName("AISuggestedCategoryName");

        builder.Property(t => t.AiSuggestedParentCategoryName)
            .HasMaxLength(200)
            .HasColumnName("AISuggestedParentCategoryName");

        builder.Property(t => t.AiProviderName)
            .HasMaxLength(50)
            .HasColumnName("AIProviderName");

        builder.Property(t => t.CategoryMethod)
            .HasMaxLength(50);

        builder.Property(t => t.CategoryConfidence);

        builder.Property(t => t.VendorId)
            .HasConversion(new Converters.VendorIdConverter());

        builder.Property(t => t.AmazonOrderId)
            .HasConversion(new Converters.AmazonOrderIdConverter());

        builder.Property(t => t.SecurityId)
            .HasConversion(new Converters.SecurityIdConverter());

        // Share counts and per-share prices keep 8 decimal places, so a fractional quantity such
        // as 0.12345678 is stored without rounding.
        builder.Property(t => t.Shares)
            .HasPrecision(18, 8);

        // PricePerShare and Commission follow the same owned pattern as OriginalAmount, each with
        // its own named amount and currency columns.
        builder.OwnsOne(t => t.PricePerShare, price =>
        {
            price.Property(p => p.Amount)
                .HasColumnName("PricePerShare")
                .HasPrecision(18, 8);

            price.Property(p => p.Currency)
                .HasColumnName("PricePerShareCurrency")
                .HasMaxLength(3)
                .HasConversion<Converters.CurrencyConverter>();
        });

        // The action is optional, so the enum maps to a nullable integer column.
        builder.Property(t => t.InvestmentAction)
            .HasConversion<int?>();

        builder.OwnsOne(t => t.Commission, commission =>
        {
            commission.Property(c => c.Amount)
                .HasColumnName("Commission")
                .HasPrecision(18, 2);

            commission.Property(c => c.Currency)
                .HasColumnName("CommissionCurrency")
                .HasMaxLength(3)
                .HasConversion<Converters.CurrencyConverter>();
        });

        builder.Property(t => t.CreatedAt).IsRequired();
        builder.Property(t => t.ModifiedAt).IsRequired();

        // As with tags, a stale Version makes the update or delete match no row, and EF Core
        // throws a concurrency exception.
        builder.Property(t => t.Version).IsRequired().IsConcurrencyToken();

        // These members are excluded from the model, so they get no columns and their values are
        // never read from or written to the database.
        builder.Ignore(t => t.DomainEvents);
        builder.Ignore(t => t.IsInvestmentTransaction);
        builder.Ignore(t => t.IsAmazonOrder);
        builder.Ignore(t => t.IsNewCategorySuggestion);
        builder.Ignore(t => t.NeedsReview);
        builder.Ignore(t => t.IsAccepted);
        builder.Ignore(t => t.IsFromBankSync);
        builder.Ignore(t => t.CanAddSplits);

        // Neither side has a navigation property here. Deleting an account cascades to all of its
        // transactions.
        builder.HasOne<RenlaRa.Domain.Accounts.Account>()
            .WithMany()
            .HasForeignKey(t => t.AccountId)
            .OnDelete(DeleteBehavior.Cascade)
            .IsRequired();

        // Splits load through the Splits collection, keyed by TransactionId, and are deleted along
        // with their parent transaction.
        builder.HasMany(t => t.Splits)
            .WithOne()
            .HasForeignKey(s => s.TransactionId)
            .OnDelete(DeleteBehavior.Cascade);

        // Tags are left out of this mapping, so tags set on a transaction are not saved through
        // it.
        builder.Ignore(t => t.Tags);

        builder.HasIndex(t => t.AccountId);
        builder.HasIndex(t => t.Date);
        builder.HasIndex(t => t.CategoryId);
        // This serves queries that filter by account and then filter or sort by date.
        builder.HasIndex(t => new { t.AccountId, t.Date });
        builder.HasIndex(t => t.BusinessType);
        builder.HasIndex(t => t.Status);

        // The explicit name fixes the index name in migrations instead of leaving it to EF naming
        // conventions.
        builder.HasIndex(t => new { t.AccountId, t.Status, t.CategoryId })
            .HasDatabaseName("IX_Transactions_AccountId_Status_CategoryId");

        // Partial unique index: import deduplication
        builder.HasIndex(t => new { t.AccountId, t.ImportId })
            .IsUnique()
            .HasFilter("\"ImportId\" IS NOT NULL");

        // These indexes support lookups by security, either alone or within one account.
        builder.HasIndex(t => t.SecurityId);
        builder.HasIndex(t => new { t.AccountId, t.SecurityId });

        // Partial index for bank sync lookups
        builder.HasIndex(t => new { t.LinkedAccountId, t.ExternalTransactionId })
            .HasDatabaseName("IX_Transaction_BankSync")
            .HasFilter("\"LinkedAccountId\" IS NOT NULL AND \"ExternalTransactionId\" IS NOT NULL");
    }
}
