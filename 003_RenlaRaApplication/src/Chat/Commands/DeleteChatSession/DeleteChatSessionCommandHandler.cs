/*
 * Handles chat-session deletion. It wraps the command's Guid in a ChatSessionId, loads the
 * session, and only if it exists deletes it and commits through the unit of work.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Chat;

namespace RenlaRa.Application.Chat.Commands.DeleteChatSession;

public class DeleteChatSessionCommandHandler : IRequestHandler<DeleteChatSessionCommand>
{
    private readonly IChatSessionRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public DeleteChatSessionCommandHandler(IChatSessionRepository repository, IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(DeleteChatSessionCommand command, CancellationToken cancellationToken)
    {
        var sessionId = new ChatSessionId(command.SessionId);
        var session = await _repository.GetByIdAsync(sessionId, cancellationToken);

        // An unknown id returns without error and without any save.
        if (session is null)
        {
            return; // Idempotent - already deleted
        }

        await _repository.DeleteAsync(session, cancellationToken);
        // The deletion is committed only after DeleteAsync has run on the loaded session.
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
