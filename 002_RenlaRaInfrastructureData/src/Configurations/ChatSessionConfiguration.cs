/*
 * Stores chat sessions with ids the application assigns and a required title of up to 500
 * characters. Sessions have a one-to-many link to messages by SessionId, and deleting a session
 * deletes its messages.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using RenlaRa.Domain.Chat;

namespace RenlaRa.Infrastructure.Data.Configurations;

/// <summary>
/// Maps ChatSession to the ChatSessions table; its messages are a child table deleted with it.
/// </summary>
public class ChatSessionConfiguration : IEntityTypeConfiguration<ChatSession>
{
    public void Configure(EntityTypeBuilder<ChatSession> builder)
    {
        builder.ToTable("ChatSessions");

        builder.HasKey(e => e.Id);
        builder.Property(e => e.Id).ValueGeneratedNever();

        builder.Property(s => s.Title).IsRequired().HasMaxLength(500);

        builder.HasMany(s => s.Messages)
            .WithOne()
            .HasForeignKey(m => m.SessionId)
            .OnDelete(DeleteBehavior.Cascade);
        // Messages are read and written through the backing field.
        builder.Navigation(s => s.Messages).UsePropertyAccessMode(PropertyAccessMode.Field);

        // Indexed for ordering or filtering sessions by the time of their latest message.
        builder.HasIndex(s => s.LastMessageAt);
    }
}
