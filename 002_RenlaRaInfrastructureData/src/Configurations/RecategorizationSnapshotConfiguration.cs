/*
 * Stores recategorization snapshots with ids the application assigns, short method names, and
 * previous and new confidences at four decimals. Each snapshot links to its run by RunId, and the
 * table is indexed by transaction.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps RecategorizationSnapshot to the RecategorizationSnapshots table; snapshots go with their run.
/// </summary>
public class RecategorizationSnapshotConfiguration : IEntityTypeConfiguration<RecategorizationSnapshot>
{
    public void Configure(EntityTypeBuilder<RecategorizationSnapshot> builder)
    {
        builder.ToTable("RecategorizationSnapshots");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(s => s.PreviousCategoryMethod).HasMaxLength(50);
        builder.Property(s => s.NewCategoryMethod).HasMaxLength(50);
        // Precision 9 with scale 4 holds values up to 99999.9999, for example 0.9375.
        builder.Property(s => s.PreviousConfidence).HasPrecision(9, 4);
        builder.Property(s => s.NewConfidence).HasPrecision(9, 4);

        // There is no navigation in either direction, and deleting a run deletes its snapshot
        // rows.
        builder.HasOne<RecategorizationRun>()
            .WithMany()
            .HasForeignKey(s => s.RunId)
            .OnDelete(DeleteBehavior.Cascade);

        builder.HasIndex(s => s.TransactionId);
    }
}
