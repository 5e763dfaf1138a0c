using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Domain.Import;

namespace RenlaRa.Application.Import.Templates.Commands.MarkTemplateForTesting;

/// <summary>
/// Command to mark a template for testing.
/// </summary>
public record MarkTemplateForTestingCommand(Guid TemplateId) : ICommand;
