/*
 * Command message naming, by its Guid, the chat session to delete.
 */
using MediatR;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Chat.Commands.DeleteChatSession;

public record DeleteChatSessionCommand(
    Guid SessionId) : ICommand;
