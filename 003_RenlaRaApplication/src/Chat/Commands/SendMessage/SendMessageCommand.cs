/*
 * Request record carrying a session's Guid and message text, answered with a ChatMessageDto.
 */
using MediatR;
using RenlaRa.Application.Chat.DTOs;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Chat.Commands.SendMessage;

public record SendMessageCommand(
    Guid SessionId,
    string Content) : ICommand<ChatMessageDto>;
