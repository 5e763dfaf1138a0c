/*
 * Looks up one bank statement template by Guid through MediatR: the handler wraps the Guid in the
 * domain id type, asks the repository for the entity and maps it with
 * BankStatementTemplateDto.FromEntity.
 */
using MediatR;
using RenlaRa.Application.Import.Templates.DTOs;
using RenlaRa.Domain.Import;

namespace RenlaRa.Application.Import.Templates.Queries;

// ── Query ─────────────────────────────────────────────────────────────────────

public record GetTemplateByIdQuery(Guid TemplateId)
    : IRequest<BankStatementTemplateDto?>;

// ── Handler ───────────────────────────────────────────────────────────────────

public class GetTemplateByIdQueryHandler(
    IBankStatementTemplateRepository repository)
    : IRequestHandler<GetTemplateByIdQuery, BankStatementTemplateDto?>
{
    public async Task<BankStatementTemplateDto?> Handle(
        GetTemplateByIdQuery request,
        CancellationToken cancellationToken)
    {
        var template = await repository.GetByIdAsync(
            BankStatementTemplateId.From(request.TemplateId),
            cancellationToken);

        // A missing template yields null rather than an exception, so callers must check the
        // result.
        return template is null ? null : BankStatementTemplateDto.FromEntity(template);
    }
}
