using RenlaRa.Application.Common;

namespace RenlaRa.Application.Tags.Commands.DeleteTag;

/// <summary>
/// Deletes a tag and takes it off every transaction that carries it.
/// </summary>
public record DeleteTagCommand(Guid Id) : ICommand;
