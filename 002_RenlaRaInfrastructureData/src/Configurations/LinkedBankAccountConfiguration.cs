/*
 * Stores linked bank accounts with ids the application assigns, a required external id, name,
 * type, mask, subtype and currency, and balances at two decimals. It also indexes the connection
 * and external-id pair and the internal account.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Banking;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps LinkedBankAccount to the LinkedBankAccounts table.
/// </summary>
public class LinkedBankAccountConfiguration : IEntityTypeConfiguration<LinkedBankAccount>
{
    public void Configure(EntityTypeBuilder<LinkedBankAccount> builder)
    {
        builder.ToTable("LinkedBankAccounts");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(l => l.ExternalAccountId).IsRequired().HasMaxLength(200);
        builder.Property(l => l.Name).IsRequired().HasMaxLength(200);
        builder.Property(l => l.AccountType).IsRequired().HasMaxLength(50);
        builder.Property(l => l.Mask).IsRequired().HasMaxLength(20);
        builder.Property(l => l.Subtype).IsRequired().HasMaxLength(50);
        builder.Property(l => l.SyncCursor).HasMaxLength(2000);
        builder.Property(l => l.CurrentBalance).HasPrecision(18, 2);
        builder.Property(l => l.AvailableBalance).HasPrecision(18, 2);
        // Three characters fits a code such as USD.
        builder.Property(l => l.CurrencyCode).IsRequired().HasMaxLength(3);

        // Unique per connection: the same external account id may appear under different
        // connections but only once within one, so a repeated insert fails.
        builder.HasIndex(l => new { l.ConnectionId, l.ExternalAccountId }).IsUnique();
        builder.HasIndex(l => l.InternalAccountId);
    }
}
