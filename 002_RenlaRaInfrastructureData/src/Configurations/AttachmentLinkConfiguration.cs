using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Attachments;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps AttachmentLink to the AttachmentLinks table; the linked record is named by type and raw id.
/// </summary>
public class AttachmentLinkConfiguration : IEntityTypeConfiguration<AttachmentLink>
{
    public void Configure(EntityTypeBuilder<AttachmentLink> builder)
    {
        builder.ToTable("AttachmentLinks");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(l => l.Notes).HasMaxLength(2000);

        builder.HasIndex(l => new { l.EntityType, l.EntityId });
        builder.HasIndex(l => l.AttachmentId);
    }
}
