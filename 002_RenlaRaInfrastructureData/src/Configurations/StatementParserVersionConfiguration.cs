/*
 * Tells EF Core how to store statement parser versions: the table, the key, which text is required
 * or length-capped, and one composite index.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.StatementExtractor;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps StatementParserVersion to the StatementParserVersions table.
/// </summary>
public class StatementParserVersionConfiguration : IEntityTypeConfiguration<StatementParserVersion>
{
    public void Configure(EntityTypeBuilder<StatementParserVersion> builder)
    {
        builder.ToTable("StatementParserVersions");

        builder.HasKey(e => e.Id);
        // The id set in code before insert is written as is, and the database generates none.
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(v => v.ScriptContent).IsRequired();
        builder.Property(v => v.GeneratedBy).HasMaxLength(100);
        builder.Property(v => v.RollbackReason).HasMaxLength(1000);

        // Unique over the pair, so a parser can hold only one row per version number, and saving a
        // duplicate pair fails.
        builder.HasIndex(v => new { v.ParserId, v.VersionNumber }).IsUnique();
    }
}
