/*
 * Stores chat messages with ids the application assigns and required content of unbounded length.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Chat;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps ChatMessage to the ChatMessages table.
/// </summary>
public class ChatMessageConfiguration : IEntityTypeConfiguration<ChatMessage>
{
    public void Configure(EntityTypeBuilder<ChatMessage> builder)
    {
        builder.ToTable("ChatMessages");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(m => m.Content).IsRequired();

        // The composite index supports reading one session's messages in OrderIndex order.
        builder.HasIndex(m => new { m.SessionId, m.OrderIndex });
    }
}
