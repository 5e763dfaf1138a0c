/*
 * Stores linked broker accounts with ids the application assigns, a required external id, name and
 * currency, an optional type and mask, and total value and cash balance at two decimals.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps LinkedBrokerAccount to the LinkedBrokerAccounts table.
/// </summary>
public class LinkedBrokerAccountConfiguration : IEntityTypeConfiguration<LinkedBrokerAccount>
{
    public void Configure(EntityTypeBuilder<LinkedBrokerAccount> builder)
    {
        builder.ToTable("LinkedBrokerAccounts");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(l => l.ExternalAccountId).IsRequired().HasMaxLength(200);
        builder.Property(l => l.Name).IsRequired().HasMaxLength(200);
        // Unlike in the bank-account mapping, type and mask are optional here.
        builder.Property(l => l.AccountType).HasMaxLength(50);
        builder.Property(l => l.Mask).HasMaxLength(20);
        builder.Property(l => l.CurrencyCode).IsRequired().HasMaxLength(3);
        builder.Property(l => l.TotalValue).HasPrecision(18, 2);
        builder.Property(l => l.CashBalance).HasPrecision(18, 2);

        // An external account id can occur only once per connection, so a second row with the same
        // pair fails to save.
        builder.HasIndex(l => new { l.ConnectionId, l.ExternalAccountId }).IsUnique();
    }
}
