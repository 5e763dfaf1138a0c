/*
 * Init-only summary of one chat session for a list, with provider, mode, archive flag and
 * last-message time; Preview may be null.
 */
using RenlaRa.Domain.Chat;

namespace RenlaRa.Application.Chat.DTOs;

public record ChatSessionListItemDto
{
    public Guid Id { get; init; }
    public string Title { get; init; } = string.Empty;
    public AIProvider Provider { get; init; }
    public string ProviderDisplayName { get; init; } = string.Empty;
    public ChatMode Mode { get; init; }
    public bool IsArchived { get; init; }
    public DateTime LastMessageAt { get; init; }

    public string? Preview { get; init; }
}
