/*
 * Stores statement parsers with ids the application assigns, a required bank name, fingerprint and
 * account type, and an optional blob URL and notes. Parsers have a one-to-many link to versions by
 * ParserId, and the versions are deleted with the parser.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.StatementExtractor;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps StatementParser to the StatementParsers table; its versions are a child table deleted with it.
/// </summary>
public class StatementParserConfiguration : IEntityTypeConfiguration<StatementParser>
{
    public void Configure(EntityTypeBuilder<StatementParser> builder)
    {
        builder.ToTable("StatementParsers");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(p => p.BankName).IsRequired().HasMaxLength(200);
        builder.Property(p => p.BankFingerprint).IsRequired().HasMaxLength(200);
        builder.Property(p => p.AccountType).IsRequired().HasMaxLength(50);
        builder.Property(p => p.AzureBlobUrl).HasMaxLength(2000);
        builder.Property(p => p.Notes).HasMaxLength(4000);

        builder.HasMany(p => p.Versions)
            .WithOne()
            .HasForeignKey(v => v.ParserId)
            .OnDelete(DeleteBehavior.Cascade);
        // Versions are read and written through the backing field.
        builder.Navigation(p => p.Versions).UsePropertyAccessMode(PropertyAccessMode.Field);

        // The composite index is not unique, so several parsers may share a fingerprint and
        // account type.
        builder.HasIndex(p => new { p.BankFingerprint, p.AccountType });
    }
}
