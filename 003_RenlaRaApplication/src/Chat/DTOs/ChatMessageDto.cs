/*
 * Init-only shape of one chat message; TokenCount is nullable, so a message may carry no count.
 */
using RenlaRa.Domain.Chat;

namespace RenlaRa.Application.Chat.DTOs;

public record ChatMessageDto
{
    public Guid Id { get; init; }
    public MessageRole Role { get; init; }
    public string Content { get; init; } = string.Empty;
    public int? TokenCount { get; init; }
    public int OrderIndex { get; init; }
    public DateTime CreatedAt { get; init; }
}
