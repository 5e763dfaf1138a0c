/*
 * Maps DuplicateResolution records, which pair an account and a fingerprint with a stored
 * resolution, onto the DuplicateResolutions table. Besides sizes and conversions, it allows at
 * most one row per account and fingerprint. It also indexes lookups by account, applied count and
 * resolution kind.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Import;
using RenlaRa.Domain.Transactions;
using RenlaRa.Infrastructure.Data.Converters;

namespace RenlaRa.Infrastructure.Data.Configurations;

public class DuplicateResolutionConfiguration : IEntityTypeConfiguration<DuplicateResolution>
{
    public void Configure(EntityTypeBuilder<DuplicateResolution> builder)
    {
        builder.ToTable("DuplicateResolutions");
        builder.HasKey(d => d.Id);

        // The id passes through its converter and is never generated by the database, so it must
        // be set before the row is added.
        builder.Property(d => d.Id)
               .HasConversion<DuplicateResolutionIdConverter>()
               .HasColumnName("Id")
               .ValueGeneratedNever();

        builder.Property(d => d.AccountId)
               .IsRequired();

        builder.Property(d => d.Fingerprint)
               .IsRequired()
               .HasMaxLength(500);

        builder.Property(d => d.NormalizedPayee)
               .IsRequired()
               .HasMaxLength(500);

        // Precision 18 with scale 2 keeps two decimal places and up to 16 digits before the point,
        // so a pattern such as 1234.56 fits exactly.
        builder.Property(d => d.AmountPattern)
               .IsRequired()
               .HasPrecision(18, 2);

        // The enum is stored as its member name rather than its number, so renaming a member
        // leaves existing rows unreadable. The 20-character limit caps member name length.
        builder.Property(d => d.Resolution)
               .IsRequired()
               .HasConversion<string>()
               .HasMaxLength(20);

        builder.Property(d => d.AppliedCount)
               .IsRequired()
               .HasDefaultValue(0);

        builder.Property(d => d.LastAppliedAt)
               .IsRequired(false);

        // This id is optional. EF does not run value converters on null, so rows without an
        // original transaction store null directly.
        builder.Property(d => d.OriginalTransactionId)
               .HasConversion<TransactionIdConverter>()
               .IsRequired(false);

        builder.Property(d => d.Note)
               .HasMaxLength(1000);

        builder.Property(d => d.CreatedAt)
               .IsRequired();

        builder.Property(d => d.ModifiedAt)
               .IsRequired();

        builder.Ignore(d => d.DomainEvents);

        // Unique constraint: one resolution per fingerprint per account
        builder.HasIndex(d => new { d.AccountId, d.Fingerprint })
               .IsUnique();

        // Query: "find resolutions for this account"
        builder.HasIndex(d => d.AccountId);

        // Query: "find top N frequently applied" (for suggestions)
        builder.HasIndex(d => d.AppliedCount);

        // Query: "find skip-type resolutions" (for auto-skip filter)
        builder.HasIndex(d => d.Resolution);
    }
}
