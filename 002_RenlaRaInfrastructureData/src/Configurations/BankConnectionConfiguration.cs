/*
 * Maps bank connections with a required institution name, institution id and encrypted access
 * token. Each connection has a cascading one-to-many to linked accounts, which point back through
 * ConnectionId and their Connection navigation.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Banking;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps BankConnection to the BankConnections table; its linked accounts are a child table deleted with it.
/// </summary>
public class BankConnectionConfiguration : IEntityTypeConfiguration<BankConnection>
{
    public void Configure(EntityTypeBuilder<BankConnection> builder)
    {
        builder.ToTable("BankConnections");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(b => b.InstitutionName).IsRequired().HasMaxLength(200);
        builder.Property(b => b.InstitutionId).IsRequired().HasMaxLength(100);
        // The stored token text cannot be null and must fit in 2000 characters.
        builder.Property(b => b.AccessTokenEncrypted).IsRequired().HasMaxLength(2000);
        builder.Property(b => b.LastError).HasMaxLength(2000);
        builder.Property(b => b.InstitutionDomain).HasMaxLength(255);
        builder.Property(b => b.UserId).HasMaxLength(200);

        builder.HasMany(b => b.LinkedAccounts)
            .WithOne(l => l.Connection)
            .HasForeignKey(l => l.ConnectionId)
            .OnDelete(DeleteBehavior.Cascade);
        // EF reads and writes the LinkedAccounts backing field rather than the property. This
        // mapping declares no index on the table.
        builder.Navigation(b => b.LinkedAccounts).UsePropertyAccessMode(PropertyAccessMode.Field);
    }
}
