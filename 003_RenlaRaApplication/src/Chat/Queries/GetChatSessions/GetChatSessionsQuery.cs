using RenlaRa.Application.Chat.DTOs;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Chat.Queries.GetChatSessions;

/// <summary>
/// Lists chat sessions, most recently active first. Archived sessions only when asked; a Limit of
/// zero or less lists them all.
/// </summary>
public record GetChatSessionsQuery(
    bool IncludeArchived = false,
    int Limit = 0) : IQuery<IReadOnlyList<ChatSessionListItemDto>>;
