using RenlaRa.Application.Chat.DTOs;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Chat.Queries.GetChatSessionById;

/// <summary>
/// One session with its messages in order; null when no session has the id.
/// </summary>
public record GetChatSessionByIdQuery(Guid SessionId) : IQuery<ChatSessionDetailDto?>;
