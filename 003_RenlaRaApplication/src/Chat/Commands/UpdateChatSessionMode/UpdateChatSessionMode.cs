/*
 * Changes the chat mode of a stored session. The handler wraps the raw Guid in a ChatSessionId,
 * loads the session, and applies the new mode through the session's own ChangeMode. It then passes
 * the session to the repository's update and commits through the unit of work.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Chat;

namespace RenlaRa.Application.Chat.Commands.UpdateChatSessionMode;

public record UpdateChatSessionModeCommand(
    Guid SessionId,
    ChatMode Mode) : ICommand;

public class UpdateChatSessionModeCommandHandler : IRequestHandler<UpdateChatSessionModeCommand>
{
    private readonly IChatSessionRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public UpdateChatSessionModeCommandHandler(
        IChatSessionRepository repository,
        IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(UpdateChatSessionModeCommand command, CancellationToken cancellationToken)
    {
        var sessionId = new ChatSessionId(command.SessionId);

        // A missing session throws InvalidOperationException before any change or save happens.
        var session = await _repository.GetByIdAsync(sessionId, cancellationToken)
            ?? throw new InvalidOperationException($"Chat session {command.SessionId} not found.");

        session.ChangeMode(command.Mode);

        await _repository.UpdateAsync(session, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
