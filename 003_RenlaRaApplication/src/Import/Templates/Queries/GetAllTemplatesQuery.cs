using MediatR;
using RenlaRa.Application.Import.Templates.DTOs;

namespace RenlaRa.Application.Import.Templates.Queries;

/// <summary>
/// Query to retrieve all stored bank statement templates.
/// </summary>
public record GetAllTemplatesQuery : IRequest<IReadOnlyList<BankStatementTemplateDto>>;
