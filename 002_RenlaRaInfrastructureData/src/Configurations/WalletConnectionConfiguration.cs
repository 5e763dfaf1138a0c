/*
 * Maps wallet connections for EF Core: a required address and label, a capped error text, a
 * foreign key to Account, and uniqueness per address and chain.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Investments;
using RenlaRa.Domain.Accounts;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps WalletConnection to the WalletConnections table; a wallet goes with its account.
/// </summary>
public class WalletConnectionConfiguration : IEntityTypeConfiguration<WalletConnection>
{
    public void Configure(EntityTypeBuilder<WalletConnection> builder)
    {
        builder.ToTable("WalletConnections");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(w => w.Address).IsRequired().HasMaxLength(200);
        builder.Property(w => w.Label).IsRequired().HasMaxLength(200);
        builder.Property(w => w.LastError).HasMaxLength(2000);

        // There is no navigation on either side. Deleting an account deletes its wallet
        // connections too.
        builder.HasOne<Account>()
            .WithMany()
            .HasForeignKey(w => w.AccountId)
            .OnDelete(DeleteBehavior.Cascade);

        // The same address may be stored once per chain, so a second row with the same address and
        // chain fails on save.
        builder.HasIndex(w => new { w.Address, w.Chain }).IsUnique();
    }
}
