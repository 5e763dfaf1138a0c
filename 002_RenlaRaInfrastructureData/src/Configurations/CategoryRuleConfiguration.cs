/*
 * Stores categorization rules with ids the application assigns, bounded name, description and
 * payee pattern text, and optional minimum and maximum amounts.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps CategoryRule to the CategoryRules table.
/// </summary>
public class CategoryRuleConfiguration : IEntityTypeConfiguration<CategoryRule>
{
    public void Configure(EntityTypeBuilder<CategoryRule> builder)
    {
        builder.ToTable("CategoryRules");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(r => r.Name).IsRequired().HasMaxLength(200);
        builder.Property(r => r.Description).HasMaxLength(1000);
        builder.Property(r => r.PayeePattern).HasMaxLength(500);
        // Both amount bounds use precision 18 and scale 2, the same as the other money-like
        // decimals here.
        builder.Property(r => r.MinAmount).HasPrecision(18, 2);
        builder.Property(r => r.MaxAmount).HasPrecision(18, 2);

        // These indexes support ordering rules by priority and finding the rules that target one
        // category.
        builder.HasIndex(r => r.Priority);
        builder.HasIndex(r => r.CategoryId);
    }
}
