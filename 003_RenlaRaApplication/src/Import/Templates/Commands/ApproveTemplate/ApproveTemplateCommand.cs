using RenlaRa.Application.Common;
using MediatR;

namespace RenlaRa.Application.Import.Templates.Commands.ApproveTemplate;

/// <summary>
/// Command to approve an import template for use.
/// </summary>
public record ApproveTemplateCommand(Guid TemplateId) : ICommand;
