/*
 * Maps stored preferences for EF Core: each row holds a required key, value and type name, an
 * optional category, and an id assigned in code.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Settings;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps UserPreference to the UserPreferences table; each key is stored once.
/// </summary>
public class UserPreferenceConfiguration : IEntityTypeConfiguration<UserPreference>
{
    public void Configure(EntityTypeBuilder<UserPreference> builder)
    {
        builder.ToTable("UserPreferences");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(p => p.Key).IsRequired().HasMaxLength(200);
        builder.Property(p => p.Category).HasMaxLength(100);
        builder.Property(p => p.Value).IsRequired();
        builder.Property(p => p.ValueType).IsRequired().HasMaxLength(50);

        // Unique on Key, so adding a second row with a key that already exists fails on save
        // instead of adding another entry.
        builder.HasIndex(p => p.Key).IsUnique();
    }
}
