/*
 * Builds the chat session list. It fetches either all sessions or only active ones, sorts them by
 * latest activity first, optionally trims the result to a limit, and maps each session to a list
 * item.
 */
using MediatR;
using RenlaRa.Application.Chat.DTOs;
using RenlaRa.Domain.Chat;

namespace RenlaRa.Application.Chat.Queries.GetChatSessions;

public class GetChatSessionsQueryHandler : IRequestHandler<GetChatSessionsQuery, IReadOnlyList<ChatSessionListItemDto>>
{
    private readonly IChatSessionRepository _repository;

    public GetChatSessionsQueryHandler(IChatSessionRepository repository)
    {
        _repository = repository;
    }

    public async Task<IReadOnlyList<ChatSessionListItemDto>> Handle(
        GetChatSessionsQuery query,
        CancellationToken cancellationToken)
    {
        // IncludeArchived decides which of the two repository calls runs; only one is awaited.
        var sessions = query.IncludeArchived
            ? await _repository.GetAllAsync(cancellationToken)
            : await _repository.GetActiveAsync(cancellationToken);

        IEnumerable<ChatSession> ordered = sessions.OrderByDescending(s => s.LastMessageAt);
        // The limit is applied after sorting, so it keeps the most recent sessions: 12 sessions
        // with Limit 5 yield the 5 latest, and a Limit of 0 or below keeps all 12.
        if (query.Limit > 0)
            ordered = ordered.Take(query.Limit);

        // ToList runs the sort, the take and the mapping here, so the caller gets a materialized
        // list.
        return ordered
            .Select(s => new ChatSessionListItemDto
            {
                Id = s.Id.Value,
                Title = s.Title,
                Provider = s.Provider,
                ProviderDisplayName = s.Provider.GetDisplayName(),
                Mode = s.Mode,
                IsArchived = s.IsArchived,
                LastMessageAt = s.LastMessageAt,
                Preview = s.Preview
            })
            .ToList();
    }
}
