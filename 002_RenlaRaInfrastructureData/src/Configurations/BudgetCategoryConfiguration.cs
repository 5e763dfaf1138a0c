/*
 * Stores budget category lines with their decimal values at two places. A private dictionary field
 * is kept as a JSON text column, and a custom comparer lets change tracking see edits to it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Budgeting;
using System.Text.Json;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps BudgetCategory to the BudgetCategories table; the optional per-month amounts are kept as JSON in one column.
/// </summary>
public class BudgetCategoryConfiguration : IEntityTypeConfiguration<BudgetCategory>
{
    public void Configure(EntityTypeBuilder<BudgetCategory> builder)
    {
        builder.ToTable("BudgetCategories");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        // Precision 18 with scale 2 allows up to 16 digits before the point and two after, for
        // example 1234.56.
        builder.Property(c => c.Amount).HasPrecision(18, 2);
        builder.Property(c => c.RolloverAmount).HasPrecision(18, 2);
        builder.Property(c => c.AlertThreshold).HasPrecision(18, 2);
        builder.Property(c => c.CategoryName).IsRequired().HasMaxLength(200);
        builder.Property(c => c.CurrencyCode).IsRequired().HasMaxLength(3);

        // Maps the private field by name. A null dictionary stores a null column; otherwise {1:
        // 100, 3: 250.5} is written as {"1":100,"3":250.5}. The comparer treats two dictionaries
        // with the same key/value pairs as equal and snapshots a copy, so EF Core notices in-place
        // edits.
        builder.Property<Dictionary<int, decimal>?>("_monthlyAmounts")
            .HasColumnName("MonthlyAmountsJson")
            .HasConversion(
                v => v == null ? null : JsonSerializer.Serialize(v, (JsonSerializerOptions?)null),
                v => v == null ? null : JsonSerializer.Deserialize<Dictionary<int, decimal>>(v, (JsonSerializerOptions?)null),
                new ValueComparer<Dictionary<int, decimal>?>(
                    (a, b) => a == null ? b == null : b != null && a.Count == b.Count && !a.Except(b).Any(),
                    v => v == null ? 0 : v.Aggregate(0, (h, p) => HashCode.Combine(h, p.Key, p.Value)),
                    v => v == null ? null : new Dictionary<int, decimal>(v)));

        builder.HasIndex(c => new { c.BudgetId, c.CategoryId });
    }
}
