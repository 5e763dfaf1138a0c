/*
 * Returns the templates the repository deems usable, mapped to DTOs; which ones qualify is decided
 * entirely inside GetUsableTemplatesAsync.
 */
using MediatR;
using RenlaRa.Application.Import.Templates.DTOs;
using RenlaRa.Domain.Import;

namespace RenlaRa.Application.Import.Templates.Queries;

public record GetUsableTemplatesQuery : IRequest<IReadOnlyList<BankStatementTemplateDto>>;

public class GetUsableTemplatesQueryHandler(
    IBankStatementTemplateRepository repository)
    : IRequestHandler<GetUsableTemplatesQuery, IReadOnlyList<BankStatementTemplateDto>>
{
    public async Task<IReadOnlyList<BankStatementTemplateDto>> Handle(
        GetUsableTemplatesQuery request,
        CancellationToken cancellationToken)
    {
        var templates = await repository.GetUsableTemplatesAsync(cancellationToken);

        // ToList runs the mapping here, so callers receive a finished list rather than a deferred
        // query.
        return templates
            .Select(BankStatementTemplateDto.FromEntity)
            .ToList();
    }
}
