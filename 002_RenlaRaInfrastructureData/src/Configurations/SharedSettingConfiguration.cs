/*
 * Maps shared settings as rows holding a category, a key, an optional string value of up to 10000
 * characters and a required ValueType text.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Settings;

namespace RenlaRa.Infrastructure.Data.Configurations;

public class SharedSettingConfiguration : IEntityTypeConfiguration<SharedSetting>
{
    public void Configure(EntityTypeBuilder<SharedSetting> builder)
    {
        builder.ToTable("SharedSettings");
        builder.HasKey(s => s.Id);

        builder.Property(s => s.Category)
            .IsRequired()
            .HasMaxLength(100);

        builder.Property(s => s.Key)
            .IsRequired()
            .HasMaxLength(200);

        builder.Property(s => s.Value)
            .HasMaxLength(10000);

        builder.Property(s => s.ValueType)
            .IsRequired()
            .HasMaxLength(50);

        // The unique index allows one row per key within a category, so saving a duplicate pair
        // fails.
        builder.HasIndex(s => new { s.Category, s.Key }).IsUnique();
    }
}
