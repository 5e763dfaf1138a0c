/*
 * Loads one chat session by id and maps it to a detail record, returning null when the repository
 * finds none. Each message is copied into a new message record.
 */
using MediatR;
using RenlaRa.Application.Chat.DTOs;
using RenlaRa.Domain.Chat;

namespace RenlaRa.Application.Chat.Queries.GetChatSessionById;

public class GetChatSessionByIdQueryHandler : IRequestHandler<GetChatSessionByIdQuery, ChatSessionDetailDto?>
{
    private readonly IChatSessionRepository _repository;

    public GetChatSessionByIdQueryHandler(IChatSessionRepository repository)
    {
        _repository = repository;
    }

    public async Task<ChatSessionDetailDto?> Handle(
        GetChatSessionByIdQuery query,
        CancellationToken cancellationToken)
    {
        // The raw Guid is wrapped in the domain id type. The lookup goes through
        // GetByIdWithMessagesAsync, whose result supplies the Messages read below.
        var session = await _repository.GetByIdWithMessagesAsync(new ChatSessionId(query.SessionId), cancellationToken);
        if (session is null)
            return null;

        // Messages are sorted by OrderIndex with a stable ascending OrderBy, so indexes 2, 0, 1
        // come out as 0, 1, 2, and equal indexes keep the repository's order.
        return new ChatSessionDetailDto
        {
            Id = session.Id.Value,
            Title = session.Title,
            Provider = session.Provider,
            Mode = session.Mode,
            IsArchived = session.IsArchived,
            Messages = session.Messages
                .OrderBy(m => m.OrderIndex)
                .Select(m => new ChatMessageDto
                {
                    Id = m.Id.Value,
                    Role = m.Role,
                    Content = m.Content,
                    TokenCount = m.TokenCount,
                    OrderIndex = m.OrderIndex,
                    CreatedAt = m.CreatedAt
                })
                .ToList()
        };
    }
}
