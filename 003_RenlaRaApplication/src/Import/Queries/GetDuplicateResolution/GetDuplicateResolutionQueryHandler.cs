/*
 * Answers a duplicate-resolution lookup by passing the query's account, normalized payee and
 * amount to the repository's pattern search and turning the match, if there is one, into a DTO.
 * When nothing matches, the handler returns null instead of throwing, so callers must handle the
 * nullable result.
 */
using MediatR;
using RenlaRa.Application.Import.DTOs;
using RenlaRa.Domain.Import;

namespace RenlaRa.Application.Import.Queries.GetDuplicateResolution;

public class GetDuplicateResolutionQueryHandler : IRequestHandler<GetDuplicateResolutionQuery, DuplicateResolutionDto?>
{
    private readonly IDuplicateResolutionRepository _repository;

    public GetDuplicateResolutionQueryHandler(IDuplicateResolutionRepository repository)
    {
        _repository = repository;
    }

    /// <summary>
    /// The cancellation token goes to the repository call unchanged.
    /// </summary>
    public async Task<DuplicateResolutionDto?> Handle(GetDuplicateResolutionQuery query, CancellationToken ct)
    {
        var resolution = await _repository.FindByPatternAsync(
            query.AccountId, query.NormalizedPayee, query.Amount, ct);

        if (resolution is null)
            return null;

        return MapToDto(resolution);
    }

    /// <summary>
    /// Copies each field one to one, except that Id is unwrapped through its Value and Resolution
    /// is turned into text with ToString.
    /// </summary>
    private static DuplicateResolutionDto MapToDto(DuplicateResolution resolution)
    {
        return new DuplicateResolutionDto
        {
            Id = resolution.Id.Value,
            AccountId = resolution.AccountId,
            Fingerprint = resolution.Fingerprint,
            NormalizedPayee = resolution.NormalizedPayee,
            AmountPattern = resolution.AmountPattern,
            Resolution = resolution.Resolution.ToString(),
            AppliedCount = resolution.AppliedCount,
            LastAppliedAt = resolution.LastAppliedAt,
            Note = resolution.Note,
            CreatedAt = resolution.CreatedAt,
        };
    }
}
