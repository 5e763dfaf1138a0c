using RenlaRa.Application.Common;
using RenlaRa.Application.Tags.DTOs;

namespace RenlaRa.Application.Tags.Commands.UpdateTag;

/// <summary>
/// Renames a tag and/or changes its appearance.
/// </summary>
public record UpdateTagCommand(Guid Id, UpdateTagRequest Request) : ICommand;
