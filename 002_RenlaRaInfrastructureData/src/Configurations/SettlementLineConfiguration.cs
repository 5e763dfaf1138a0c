/*
 * Maps each SettlementLine to the SettlementLines table, keyed by a typed ID that the domain
 * assigns itself. A line stores its raw and normalized descriptions, one required money amount,
 * optional order, SKU and marketplace text, and nullable links to a category, an account, a
 * mapping rule and a transaction. Line category and mapping confidence are stored as enum integers
 * and indexed for filtering.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Marketplace;
using RenlaRa.Domain.Transactions;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using RenlaRa.Infrastructure.Data.Converters;

namespace RenlaRa.Infrastructure.Data.Configurations;

public class SettlementLineConfiguration : IEntityTypeConfiguration<SettlementLine>
{
    public void Configure(EntityTypeBuilder<SettlementLine> builder)
    {
        builder.ToTable("SettlementLines");

        builder.HasKey(l => l.Id);

        builder.Property(l => l.Id)
            .HasColumnName("Id")
            .HasConversion<SettlementLineIdConverter>()
            .ValueGeneratedNever();

        // Required foreign key back to the parent settlement. The Settlement configuration defines
        // the relationship with cascade delete, so lines are removed with their settlement.
        builder.Property(l => l.SettlementId)
            .HasConversion<SettlementIdConverter>()
            .IsRequired();

        builder.Property(l => l.TransactionType)
            .IsRequired()
            .HasMaxLength(100);

        builder.Property(l => l.AmountDescription)
            .IsRequired()
            .HasMaxLength(500);

        builder.Property(l => l.NormalizedDescription)
            .IsRequired()
            .HasMaxLength(500);

        // The amount is split into Amount and AmountCurrency columns on the line's row and may not
        // be null.
        builder.ComplexProperty(l => l.Amount, m =>
        {
            m.Property(p => p.Amount).HasColumnName("Amount").HasPrecision(18, 2).IsRequired();
            m.Property(p => p.Currency).HasColumnName("AmountCurrency").HasConversion<CurrencyConverter>().HasMaxLength(3).IsRequired();
        });

        builder.Property(l => l.OrderId)
            .HasMaxLength(100);

        builder.Property(l => l.Sku)
            .HasMaxLength(100);

        builder.Property(l => l.Marketplace)
            .HasMaxLength(100);

        builder.Property(l => l.LineCategory)
            .IsRequired()
            .HasConversion<int>();

        // These are optional typed IDs, stored as nullable columns through their converters.
        builder.Property(l => l.MappedCategoryId)
            .HasConversion<CategoryIdConverter>();

        builder.Property(l => l.MappedAccountId)
            .HasConversion<AccountIdConverter>();

        builder.Property(l => l.AppliedMappingRuleId)
            .HasConversion<FeeMappingIdConverter>();

        builder.Property(l => l.MappingConfidence)
            .IsRequired()
            .HasConversion<int>();

        builder.Property(l => l.CreatedTransactionId)
            .HasConversion<TransactionIdConverter>();

        // Indexes
        builder.HasIndex(l => l.SettlementId);
        builder.HasIndex(l => l.MappingConfidence);
        builder.HasIndex(l => l.PostingDate);
        builder.HasIndex(l => l.LineCategory);
        // Covers queries that fetch one settlement's lines of a given category.
        builder.HasIndex(l => new { l.SettlementId, l.LineCategory });

        // Ignore domain events
        builder.Ignore(l => l.DomainEvents);
    }
}
