/*
 * Maps FeeMapping rules onto the FeeMappings table. Each rule is keyed by an optional platform and
 * a marketplace key, with a category target that must be set and an optional account target. Enums
 * are stored as integers, and Version guards against concurrent edits. Indexes cover lookups by
 * platform and key, and by Priority.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Marketplace;
using RenlaRa.Infrastructure.Data.Converters;

namespace RenlaRa.Infrastructure.Data.Configurations;

public class FeeMappingConfiguration : IEntityTypeConfiguration<FeeMapping>
{
    public void Configure(EntityTypeBuilder<FeeMapping> builder)
    {
        builder.ToTable("FeeMappings");
        builder.HasKey(f => f.Id);

        builder.Property(f => f.Id)
               .HasConversion<FeeMappingIdConverter>()
               .HasColumnName("Id")
               .ValueGeneratedNever();

        // Converting to a nullable int stores a missing platform as null rather than as the enum's
        // zero value.
        builder.Property(f => f.Platform)
               .HasConversion<int?>();

        builder.Property(f => f.MarketplaceKey)
               .IsRequired()
               .HasMaxLength(500);

        builder.Property(f => f.MatchType)
               .IsRequired()
               .HasConversion<int>();

        // The category target is required. The account target below has no IsRequired, so its
        // nullability follows EF conventions for its type.
        builder.Property(f => f.TargetCategoryId)
               .HasConversion<CategoryIdConverter>()
               .IsRequired();

        builder.Property(f => f.TargetAccountId)
               .HasConversion<AccountIdConverter>();

        builder.Property(f => f.LineCategory)
               .IsRequired()
               .HasConversion<int>();

        builder.Property(f => f.Description)
               .HasMaxLength(500);

        builder.Property(f => f.Priority)
               .IsRequired()
               .HasDefaultValue(100);

        builder.Property(f => f.TimesApplied)
               .IsRequired()
               .HasDefaultValue(0);

        // Version goes into update and delete WHERE clauses. A stale value makes SaveChanges throw
        // DbUpdateConcurrencyException.
        builder.Property(f => f.Version)
               .IsConcurrencyToken();

        // Queries: platform (may be null = global fallback), key
        builder.HasIndex(f => new { f.Platform, f.MarketplaceKey });
        builder.HasIndex(f => f.Priority);

        // Ignore domain events
        builder.Ignore(f => f.DomainEvents);
    }
}
