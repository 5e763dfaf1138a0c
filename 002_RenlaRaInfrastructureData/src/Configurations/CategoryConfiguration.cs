using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps Category to the Categories table; the parent link is a plain column so a tree of any depth lives in one table.
/// </summary>
public class CategoryConfiguration : IEntityTypeConfiguration<Category>
{
    public void Configure(EntityTypeBuilder<Category> builder)
    {
        builder.ToTable("Categories");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(c => c.Name).IsRequired().HasMaxLength(200);
        builder.Property(c => c.Icon).HasMaxLength(100);
        builder.Property(c => c.Color).HasMaxLength(20);
        builder.Property(c => c.DeductiblePercent).HasPrecision(5, 2).HasDefaultValue(100m);

        builder.HasIndex(c => c.ParentId);
        builder.HasIndex(c => new { c.Name, c.ParentId });
    }
}
