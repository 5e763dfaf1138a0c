/*
 * Maps file content to the FileContents table for Entity Framework Core, keyed by its SHA-256
 * value, with every mapped column required.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using RenlaRa.Domain.Files;

namespace RenlaRa.Infrastructure.Data.Configurations;

public class FileContentConfiguration : IEntityTypeConfiguration<FileContent>
{
    public void Configure(EntityTypeBuilder<FileContent> builder)
    {
        builder.ToTable("FileContents");

        // Because the hash is the primary key, each hash can appear only once, so adding content
        // whose hash is already stored fails on save.
        builder.HasKey(f => f.Sha256);

        builder.Property(f => f.Sha256)
            .HasMaxLength(64)
            .IsRequired();

        builder.Property(f => f.Content)
            .IsRequired();

        builder.Property(f => f.SizeBytes)
            .IsRequired();

        builder.Property(f => f.MimeType)
            .HasMaxLength(255)
            .IsRequired();

        builder.Property(f => f.CreatedAt)
            .IsRequired();
    }
}
