/*
 * Maps the AI settings entity to the AISettings table with a caller-assigned key, and caps the
 * model path and three provider key columns at 1000 characters each.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.AI;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps AISettings to the AISettings table.
/// </summary>
public class AISettingsConfiguration : IEntityTypeConfiguration<AISettings>
{
    public void Configure(EntityTypeBuilder<AISettings> builder)
    {
        builder.ToTable("AISettings");

        builder.HasKey(e => e.Id);
        // Neither EF nor the database generates Id, so code must set it before the row is added.
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(s => s.LocalLlamaModelPath).HasMaxLength(1000);
        builder.Property(s => s.ClaudeApiKey).HasMaxLength(1000);
        builder.Property(s => s.GeminiApiKey).HasMaxLength(1000);
        builder.Property(s => s.OpenAIApiKey).HasMaxLength(1000);
    }
}
