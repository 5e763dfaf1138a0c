/*
 * Maps each AI usage record to its own row, with required provider and model names, a six-decimal
 * cost and an index on the time it happened.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.AI;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps AIUsageRecord to the AIUsageRecords table.
/// </summary>
public class AIUsageRecordConfiguration : IEntityTypeConfiguration<AIUsageRecord>
{
    public void Configure(EntityTypeBuilder<AIUsageRecord> builder)
    {
        builder.ToTable("AIUsageRecords");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(r => r.ProviderName).IsRequired().HasMaxLength(100);
        builder.Property(r => r.ModelName).IsRequired().HasMaxLength(200);
        // Precision 18 with scale 6 keeps six digits after the point, so a cost of 0.000125
        // dollars is stored exactly.
        builder.Property(r => r.EstimatedCostUsd).HasPrecision(18, 6);

        builder.HasIndex(r => r.OccurredAt);
    }
}
