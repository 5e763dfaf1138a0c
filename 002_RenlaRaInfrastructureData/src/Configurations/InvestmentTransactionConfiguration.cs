/*
 * Stores investment transactions with ids the application assigns, quantity and price at eight
 * decimals, and a required amount and optional fees as amount-plus-currency column pairs. The link
 * to a security by SecurityId blocks deleting a security that transactions still reference.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps InvestmentTransaction to the InvestmentTransactions table.
/// </summary>
public class InvestmentTransactionConfiguration : IEntityTypeConfiguration<InvestmentTransaction>
{
    public void Configure(EntityTypeBuilder<InvestmentTransaction> builder)
    {
        builder.ToTable("InvestmentTransactions");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(t => t.Name).IsRequired().HasMaxLength(500);
        // Scale 8 keeps fractional units and prices, for example 0.12345678.
        builder.Property(t => t.Quantity).HasPrecision(18, 8);
        builder.Property(t => t.Price).HasPrecision(18, 8);
        builder.Property(t => t.ImportId).HasMaxLength(200);
        builder.Property(t => t.PlaidAccountId).HasMaxLength(100);
        builder.Property(t => t.Notes).HasMaxLength(4000);
        builder.HasMoney(t => t.Amount, "Amount");
        // Fees maps to nullable Fees and FeesCurrency columns through HasOptionalMoney.
        builder.HasOptionalMoney(t => t.Fees, "Fees");

        builder.HasOne(t => t.Security)
            .WithMany()
            .HasForeignKey(t => t.SecurityId)
            .OnDelete(DeleteBehavior.Restrict);

        // Supports listing one account's transactions by date.
        builder.HasIndex(t => new { t.AccountId, t.Date });
    }
}
