using RenlaRa.Application.Common;
using RenlaRa.Domain.Chat;

namespace RenlaRa.Application.Chat.Commands.CreateChatSession;

/// <summary>
/// When Mode is omitted, the session is about the application's own data (the Domain's default mode).
/// </summary>
public record CreateChatSessionCommand(
    string? Title,
    AIProvider Provider,
    ChatMode Mode = ChatMode.RenlaRa) : ICommand<Guid>;
