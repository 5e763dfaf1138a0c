using RenlaRa.Application.Common;
using RenlaRa.Application.Tags.DTOs;

namespace RenlaRa.Application.Tags.Commands.CreateTag;

/// <summary>
/// Creates a tag; returns its id.
/// </summary>
public record CreateTagCommand(CreateTagRequest Request) : ICommand<Guid>;
