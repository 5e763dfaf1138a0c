/*
 * Stores broker connections with ids the application assigns, a required user id and encrypted
 * secret, and bounded institution and error text. Connections have a two-way one-to-many link to
 * linked accounts, and deleting a connection deletes its accounts.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps BrokerConnection to the BrokerConnections table; its linked accounts are a child table deleted with it.
/// </summary>
public class BrokerConnectionConfiguration : IEntityTypeConfiguration<BrokerConnection>
{
    public void Configure(EntityTypeBuilder<BrokerConnection> builder)
    {
        builder.ToTable("BrokerConnections");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(b => b.UserId).IsRequired().HasMaxLength(200);
        // Required, so a connection cannot be saved without its encrypted secret.
        builder.Property(b => b.UserSecretEncrypted).IsRequired().HasMaxLength(2000);
        builder.Property(b => b.InstitutionName).HasMaxLength(200);
        builder.Property(b => b.LastError).HasMaxLength(2000);

        // Here the child side also has a Connection navigation back to its parent, so the link can
        // be walked from either end.
        builder.HasMany(b => b.LinkedAccounts)
            .WithOne(l => l.Connection)
            .HasForeignKey(l => l.ConnectionId)
            .OnDelete(DeleteBehavior.Cascade);
        builder.Navigation(b => b.LinkedAccounts).UsePropertyAccessMode(PropertyAccessMode.Field);
    }
}
