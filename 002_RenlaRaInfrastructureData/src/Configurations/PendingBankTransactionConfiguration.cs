/*
 * Maps pending bank transactions, which are imported bank rows awaiting processing, onto the
 * PendingBankTransactions table for EF Core, and runs when the model is built. Identifier
 * properties pass through value converters into storable columns. Each row belongs to a linked
 * bank account through a cascading relationship. The remaining columns get required flags, lengths
 * and precision, and indexes back lookups by account, status and date. A unique index on linked
 * account plus external transaction id rejects duplicate imports.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Banking;
using RenlaRa.Infrastructure.Data.Converters;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// EF Core configuration for PendingBankTransaction entity.
/// </summary>
public class PendingBankTransactionConfiguration : IEntityTypeConfiguration<PendingBankTransaction>
{
    public void Configure(EntityTypeBuilder<PendingBankTransaction> builder)
    {
        builder.ToTable("PendingBankTransactions");

        builder.HasKey(p => p.Id);

        // ValueGeneratedNever means the database never supplies the key, so the domain must assign
        // Id before the entity is added.
        builder.Property(p => p.Id)
            .HasConversion(new PendingBankTransactionIdConverter())
            .HasColumnName("Id")
            .ValueGeneratedNever();

        // Foreign key to LinkedBankAccount (the source bank account import)
        builder.Property(p => p.LinkedAccountId)
            .HasConversion(new LinkedBankAccountIdConverter())
            .IsRequired();

        // WithMany() has no navigation on the linked account side, and Cascade means deleting a
        // linked account deletes its pending rows.
        builder.HasOne(p => p.LinkedAccount)
            .WithMany()
            .HasForeignKey(p => p.LinkedAccountId)
            .OnDelete(DeleteBehavior.Cascade);

        // Internal account
        builder.Property(p => p.InternalAccountId)
            .HasConversion(new AccountIdConverter())
            .IsRequired();

        // Together with LinkedAccountId this value must be unique, so importing the same external
        // id twice for one linked account fails on save.
        builder.Property(p => p.ExternalTransactionId)
            .IsRequired()
            .HasMaxLength(100);

        builder.Property(p => p.Date)
            .IsRequired();

        // Precision 18, scale 2 allows up to 16 digits before the decimal point and two after.
        builder.Property(p => p.Amount)
            .IsRequired()
            .HasPrecision(18, 2);

        builder.Property(p => p.PayeeName)
            .IsRequired()
            .HasMaxLength(500);

        builder.Property(p => p.MerchantName)
            .HasMaxLength(500);

        builder.Property(p => p.PlaidCategory)
            .HasMaxLength(200);

        // Stored as the enum's integer value, so renumbering enum members changes the meaning of
        // existing rows.
        builder.Property(p => p.Status)
            .IsRequired()
            .HasConversion<int>();

        builder.Property(p => p.AssignedCategoryId)
            .HasConversion(new CategoryIdConverter());

        // Match infrastructure columns
        builder.Property(p => p.MatchedPayeeId)
            .HasConversion(new PayeeIdConverter());

        builder.Property(p => p.MatchedTransactionId)
            .HasConversion(new TransactionIdConverter());

        // No options are set, so nullability and column type come from the CLR type by convention.
        builder.Property(p => p.MatchConfidencePercent);

        builder.Property(p => p.MatchType)
            .HasMaxLength(50);

        builder.Property(p => p.MatchReason)
            .HasMaxLength(500);

        builder.Property(p => p.CreatedTransactionId)
            .HasConversion(new TransactionIdConverter());

        builder.Property(p => p.Memo)
            .HasMaxLength(500);

        // When the value is false, the CLR default, EF omits it on insert and the database default
        // of false applies.
        builder.Property(p => p.IsPending)
            .IsRequired()
            .HasDefaultValue(false);

        builder.Property(p => p.ImportedAt)
            .IsRequired();

        builder.Property(p => p.ProcessedAt);

        builder.Property(p => p.CreatedAt)
            .IsRequired();

        builder.Property(p => p.ModifiedAt)
            .IsRequired();

        // Domain events are in-memory only and get no column.
        builder.Ignore(p => p.DomainEvents);

        // Indexes
        builder.HasIndex(p => p.LinkedAccountId);

        // Only an index is declared for InternalAccountId; no relationship to an account table is
        // configured in this file.
        builder.HasIndex(p => p.InternalAccountId);

        builder.HasIndex(p => p.Status);

        builder.HasIndex(p => p.Date);

        // Unique on (LinkedAccountId, ExternalTransactionId) for dedup
        builder.HasIndex(p => new { p.LinkedAccountId, p.ExternalTransactionId })
            .IsUnique();
    }
}
