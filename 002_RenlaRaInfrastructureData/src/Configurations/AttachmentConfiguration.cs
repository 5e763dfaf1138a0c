/*
 * Maps attachments to rows holding file, storage and thumbnail details, with a required name,
 * extension, MIME type, storage path and content hash. Each attachment's links hang off it through
 * AttachmentId and are reached through a backing field.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Attachments;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps Attachment to the Attachments table; its links are a child table deleted with it.
/// </summary>
public class AttachmentConfiguration : IEntityTypeConfiguration<Attachment>
{
    public void Configure(EntityTypeBuilder<Attachment> builder)
    {
        builder.ToTable("Attachments");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(a => a.FileName).IsRequired().HasMaxLength(500);
        builder.Property(a => a.FileExtension).IsRequired().HasMaxLength(20);
        builder.Property(a => a.MimeType).IsRequired().HasMaxLength(255);
        builder.Property(a => a.StoragePath).IsRequired().HasMaxLength(1000);
        builder.Property(a => a.ThumbnailPath).HasMaxLength(1000);
        builder.Property(a => a.ThumbnailContentHash).HasMaxLength(64);
        builder.Property(a => a.ContentHash).IsRequired().HasMaxLength(64);
        builder.Property(a => a.Url).HasMaxLength(2000);
        builder.Property(a => a.Description).HasMaxLength(2000);

        // The cascade fires only when the attachment row is actually deleted; setting IsDeleted
        // leaves its links in place.
        builder.HasMany(a => a.Links)
            .WithOne()
            .HasForeignKey(l => l.AttachmentId)
            .OnDelete(DeleteBehavior.Cascade);
        builder.Navigation(a => a.Links).UsePropertyAccessMode(PropertyAccessMode.Field);

        // The content hash index is not unique, so the same content may be stored under several
        // attachments; the IsDeleted index helps filter on that flag.
        builder.HasIndex(a => a.ContentHash);
        builder.HasIndex(a => a.IsDeleted);
    }
}
