using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Tax;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps CategoryScheduleCMapping to the CategoryScheduleCMappings table; a category maps to one line.
/// </summary>
public class CategoryScheduleCMappingConfiguration : IEntityTypeConfiguration<CategoryScheduleCMapping>
{
    public void Configure(EntityTypeBuilder<CategoryScheduleCMapping> builder)
    {
        builder.ToTable("CategoryScheduleCMappings");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(m => m.Notes).HasMaxLength(2000);

        builder.HasIndex(m => m.CategoryId).IsUnique();
    }
}
