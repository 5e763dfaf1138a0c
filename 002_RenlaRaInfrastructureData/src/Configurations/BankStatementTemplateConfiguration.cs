/*
 * Maps statement templates, each with a required bank name, fingerprint and template version, plus
 * an index for looking templates up by fingerprint.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Import;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps BankStatementTemplate to the BankStatementTemplates table.
/// </summary>
public class BankStatementTemplateConfiguration : IEntityTypeConfiguration<BankStatementTemplate>
{
    public void Configure(EntityTypeBuilder<BankStatementTemplate> builder)
    {
        builder.ToTable("BankStatementTemplates");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(t => t.BankName).IsRequired().HasMaxLength(200);
        builder.Property(t => t.BankFingerprint).IsRequired().HasMaxLength(200);
        builder.Property(t => t.TemplateVersion).IsRequired().HasMaxLength(50);
        builder.Property(t => t.CreatedByUserId).HasMaxLength(200);
        builder.Property(t => t.Notes).HasMaxLength(4000);

        // The index is not unique, so several templates can share one bank fingerprint.
        builder.HasIndex(t => t.BankFingerprint);
    }
}
