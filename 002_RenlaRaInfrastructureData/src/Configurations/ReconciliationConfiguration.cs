/*
 * Stores reconciliations with ids the application assigns and the statement and opening balances
 * as amount-plus-currency column pairs. A private list of transaction ids is kept as a JSON array
 * in one text column.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Reconciliation;
using System.Text.Json;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps Reconciliation to the Reconciliations table; the ids of the reconciled transactions are kept as JSON in one column.
/// </summary>
public class ReconciliationConfiguration : IEntityTypeConfiguration<Reconciliation>
{
    public void Configure(EntityTypeBuilder<Reconciliation> builder)
    {
        builder.ToTable("Reconciliations");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(r => r.Notes).HasMaxLength(4000);
        builder.HasMoney(r => r.StatementBalance, "StatementBalance");
        builder.HasMoney(r => r.OpeningBalance, "OpeningBalance");

        // The Guids are written as a JSON array of strings, and a stored JSON null reads back as
        // an empty list. The comparer is order-sensitive, so reordering the ids counts as a
        // change. The snapshot copy lets EF Core notice ids added or removed in place.
        builder.Property<List<Guid>>("_reconciledTransactionIds")
            .HasColumnName("ReconciledTransactionIdsJson")
            .HasConversion(
                v => JsonSerializer.Serialize(v, (JsonSerializerOptions?)null),
                v => JsonSerializer.Deserialize<List<Guid>>(v, (JsonSerializerOptions?)null) ?? new List<Guid>(),
                new ValueComparer<List<Guid>>(
                    (a, b) => a!.SequenceEqual(b!),
                    v => v.Aggregate(0, (h, g) => HashCode.Combine(h, g)),
                    v => v.ToList()));

        builder.HasIndex(r => new { r.AccountId, r.StatementDate });
    }
}
