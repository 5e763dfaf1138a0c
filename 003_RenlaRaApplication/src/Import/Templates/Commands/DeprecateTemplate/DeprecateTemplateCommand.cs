using RenlaRa.Application.Common;
using MediatR;

namespace RenlaRa.Application.Import.Templates.Commands.DeprecateTemplate;

/// <summary>
/// Command to deprecate an import template.
/// </summary>
public record DeprecateTemplateCommand(Guid TemplateId, string? Reason = null) : ICommand;
