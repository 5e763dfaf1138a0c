using RenlaRa.Domain.Chat;

namespace RenlaRa.Application.Chat.DTOs;

/// <summary>
/// A chat session as opened in the assistant: its provider and mode, and its messages in order.
/// </summary>
public record ChatSessionDetailDto
{
    public Guid Id { get; init; }
    public string Title { get; init; } = string.Empty;
    public AIProvider Provider { get; init; }
    public ChatMode Mode { get; init; }
    public bool IsArchived { get; init; }
    public IReadOnlyList<ChatMessageDto> Messages { get; init; } = Array.Empty<ChatMessageDto>();
}
