/*
 * Maps log entries to rows with a required level and message, plus indexes for lookups by time and
 * by machine.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Infrastructure.Data.DataModels;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps the AppLogs table that the Desktop's database log sink writes with plain SQL.
/// </summary>
public class AppLogEntryConfiguration : IEntityTypeConfiguration<AppLogEntry>
{
    public void Configure(EntityTypeBuilder<AppLogEntry> builder)
    {
        builder.ToTable("AppLogs");

        builder.HasKey(l => l.Id);
        // The writer supplies each Id itself. Because the sink writes this table with plain SQL,
        // column names and types here must stay in step with its statements.
        builder.Property(l => l.Id).ValueGeneratedNever();
        builder.Property(l => l.Level).IsRequired().HasMaxLength(20);
        // Message has no length limit, unlike the other text columns.
        builder.Property(l => l.Message).IsRequired();
        builder.Property(l => l.SourceContext).HasMaxLength(500);
        builder.Property(l => l.MachineName).HasMaxLength(200);
        builder.Property(l => l.UserName).HasMaxLength(200);
        builder.Property(l => l.AppVersion).HasMaxLength(50);

        builder.HasIndex(l => l.Timestamp);
        builder.HasIndex(l => l.MachineName);
    }
}
