/*
 * Lists the duplicate resolutions kept for one account. It fetches them from the repository by
 * account id and maps each one to a DTO, keeping the order in which the repository returns them.
 * An empty repository result gives an empty list, not null.
 */
using MediatR;
using RenlaRa.Application.Import.DTOs;
using RenlaRa.Domain.Import;

namespace RenlaRa.Application.Import.Queries.GetDuplicateResolutionsByAccount;

public class GetDuplicateResolutionsByAccountQueryHandler : IRequestHandler<GetDuplicateResolutionsByAccountQuery, IReadOnlyList<DuplicateResolutionDto>>
{
    private readonly IDuplicateResolutionRepository _repository;

    public GetDuplicateResolutionsByAccountQueryHandler(IDuplicateResolutionRepository repository)
    {
        _repository = repository;
    }

    public async Task<IReadOnlyList<DuplicateResolutionDto>> Handle(GetDuplicateResolutionsByAccountQuery query, CancellationToken ct)
    {
        var resolutions = await _repository.GetByAccountAsync(query.AccountId, ct);

        // ToList runs the mapping at once, so the caller gets a finished list rather than a
        // deferred query.
        return resolutions.Select(MapToDto).ToList();
    }

    /// <summary>
    /// Does the same field-by-field copy as the single-resolution handler: Id is unwrapped through
    /// Value, and Resolution is rendered with ToString.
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
