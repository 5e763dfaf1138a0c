/*
 * Returns every stored bank statement template as DTOs. It loads all templates through the
 * repository, sorts them by most recent modification first and maps each entity to a DTO.
 */
using MediatR;
using RenlaRa.Application.Import.Templates.DTOs;
using RenlaRa.Domain.Import;

namespace RenlaRa.Application.Import.Templates.Queries;

/// <summary>
/// Handles retrieval of all stored templates.
/// </summary>
public class GetAllTemplatesQueryHandler
    : IRequestHandler<GetAllTemplatesQuery, IReadOnlyList<BankStatementTemplateDto>>
{
    private readonly IBankStatementTemplateRepository _repository;

    /// <summary>
    /// Initializes a new instance of the handler.
    /// </summary>
    public GetAllTemplatesQueryHandler(IBankStatementTemplateRepository repository)
    {
        _repository = repository;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<BankStatementTemplateDto>> Handle(
        GetAllTemplatesQuery request,
        CancellationToken cancellationToken)
    {
        var templates = await _repository.GetAllAsync(cancellationToken);
        // The sort runs in memory after the fetch, so the order does not depend on the repository.
        // Templates with equal ModifiedAt keep the repository's order because OrderByDescending is
        // stable.
        return templates
            .OrderByDescending(t => t.ModifiedAt)
            .Select(BankStatementTemplateDto.FromEntity)
            .ToList();
    }
}
