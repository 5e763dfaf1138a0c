using MediatR;
using RenlaRa.Application.Import.Templates.DTOs;
using RenlaRa.Domain.Import;

namespace RenlaRa.Application.Import.Templates.Queries;

/// <summary>
/// Query to retrieve templates by file fingerprint.
/// </summary>
public record GetTemplateByFingerprintQuery(string Fingerprint) : IRequest<IReadOnlyList<BankStatementTemplateDto>>;

/// <summary>
/// Handles retrieval of templates by fingerprint.
/// </summary>
public class GetTemplateByFingerprintQueryHandler
    : IRequestHandler<GetTemplateByFingerprintQuery, IReadOnlyList<BankStatementTemplateDto>>
{
    private readonly IBankStatementTemplateRepository _repository;

    /// <summary>
    /// Initializes a new instance of the handler.
    /// </summary>
    public GetTemplateByFingerprintQueryHandler(IBankStatementTemplateRepository repository)
    {
        _repository = repository;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<BankStatementTemplateDto>> Handle(
        GetTemplateByFingerprintQuery request,
        CancellationToken cancellationToken)
    {
        // A fingerprint may match several templates, so a list is returned; no match gives an
        // empty list, not null.
        var templates = await _repository.GetByFingerprintAsync(request.Fingerprint, cancellationToken);
        // Keeps the order the repository returns, and does not sort by modification date the way
        // the all-templates query does.
        return templates.Select(BankStatementTemplateDto.FromEntity).ToList();
    }
}
