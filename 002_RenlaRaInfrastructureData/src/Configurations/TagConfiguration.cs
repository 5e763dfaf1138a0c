/*
 * Maps tags to the Tags table for Entity Framework Core. It stores a strongly typed Id through a
 * value converter and keeps the text fields within length limits. Version acts as a concurrency
 * token, and a unique index on Name keeps tag names distinct.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Entity Framework configuration for the <see cref="Tag"/> entity.
/// </summary>
public class TagConfiguration : IEntityTypeConfiguration<Tag>
{
    /// <inheritdoc />
    public void Configure(EntityTypeBuilder<Tag> builder)
    {
        builder.ToTable("Tags");

        builder.HasKey(t => t.Id);

        // The database never generates tag ids, so each tag must have its Id set before it is
        // added.
        builder.Property(t => t.Id)
            .HasConversion(new Converters.TagIdConverter())
            .HasColumnName("Id")
            .ValueGeneratedNever();

        builder.Property(t => t.Name)
            .IsRequired()
            .HasMaxLength(50);

        builder.Property(t => t.Color)
            .HasMaxLength(20);

        builder.Property(t => t.Icon)
            .HasMaxLength(50);

        builder.Property(t => t.IsHidden)
            .IsRequired()
            .HasDefaultValue(false);

        builder.Property(t => t.CreatedAt).IsRequired();
        builder.Property(t => t.ModifiedAt).IsRequired();

        // Updates and deletes compare the loaded Version with the stored one. If another save
        // changed it first, no row matches and the save fails with a concurrency exception.
        builder.Property(t => t.Version).IsRequired().IsConcurrencyToken();

        builder.Ignore(t => t.DomainEvents);

        // A second tag with a Name already in the table is rejected by the database when changes
        // are saved.
        builder.HasIndex(t => t.Name).IsUnique();
    }
}
