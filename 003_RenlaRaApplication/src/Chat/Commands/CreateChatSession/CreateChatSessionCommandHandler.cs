/*
 * Handles chat-session creation. It builds a ChatSession from the command's title, provider and
 * mode, adds it through the repository, commits through the unit of work, and returns the new
 * session's id as a plain Guid.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Chat;

namespace RenlaRa.Application.Chat.Commands.CreateChatSession;

public class CreateChatSessionCommandHandler : IRequestHandler<CreateChatSessionCommand, Guid>
{
    private readonly IChatSessionRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public CreateChatSessionCommandHandler(IChatSessionRepository repository, IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Guid> Handle(CreateChatSessionCommand command, CancellationToken cancellationToken)
    {
        ChatSession session;

        // A null, empty or whitespace-only title such as "  " goes to CreateNew instead of
        // becoming the session title.
        if (!string.IsNullOrWhiteSpace(command.Title))
        {
            session = ChatSession.Create(command.Title, command.Provider, command.Mode);
        }
        else
        {
            session = ChatSession.CreateNew(command.Provider, command.Mode);
        }

        await _repository.AddAsync(session, cancellationToken);
        // The add is committed here, before the id is returned to the caller.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // Unwraps the typed session id into the Guid the command's result type requires.
        return session.Id.Value;
    }
}
