using RenlaRa.Application.Common;
using RenlaRa.Domain.Chat;

namespace RenlaRa.Application.Chat.Commands.CreateChatSession;

/// <summary>
/// When Mode is omitted, the session is created in cloud mode.
/// </summary>
public record CreateChatSessionCommand(
    string? Title,
    AIProvider Provider,
    ChatMode Mode = ChatMode.Cloud) : ICommand<Guid>;
