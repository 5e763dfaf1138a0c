using MediatR;
using RenlaRa.Application.Import.Templates.DTOs;
using RenlaRa.Domain.Import;

namespace RenlaRa.Application.Import.Templates.Queries;

/// <summary>
/// Query to find the best matching template for a given fingerprint and optional bank name.
/// </summary>
public record GetBestMatchingTemplateQuery(string Fingerprint, string? BankName = null) : IRequest<BankStatementTemplateDto?>;

/// <summary>
/// Handles retrieval of the best matching template.
/// </summary>
public class GetBestMatchingTemplateQueryHandler
    : IRequestHandler<GetBestMatchingTemplateQuery, BankStatementTemplateDto?>
{
    private readonly IBankStatementTemplateRepository _repository;

    /// <summary>
    /// Initializes a new instance of the handler.
    /// </summary>
    public GetBestMatchingTemplateQueryHandler(IBankStatementTemplateRepository repository)
    {
        _repository = repository;
    }

    /// <inheritdoc />
    public async Task<BankStatementTemplateDto?> Handle(
        GetBestMatchingTemplateQuery request,
        CancellationToken cancellationToken)
    {
        // A null bank name is passed straight to the repository, which decides how matching works
        // without one.
        var template = await _repository.GetBestMatchAsync(request.Fingerprint, request.BankName, cancellationToken);
        // Returns null when nothing matches, so callers must handle that case and not expect an
        // exception.
        return template is not null ? BankStatementTemplateDto.FromEntity(template) : null;
    }
}
