/*
 * Answers the fee-mapping query by asking the repository for mappings ordered by priority and
 * projecting each domain mapping into a flat FeeMappingDto. The optional platform goes to the
 * repository unchanged.
 */
using MediatR;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Queries.GetFeeMappings;

public class GetFeeMappingsQueryHandler : IRequestHandler<GetFeeMappingsQuery, IReadOnlyList<FeeMappingDto>>
{
    private readonly IFeeMappingRepository _feeMappingRepository;

    public GetFeeMappingsQueryHandler(IFeeMappingRepository feeMappingRepository)
    {
        _feeMappingRepository = feeMappingRepository;
    }

    public async Task<IReadOnlyList<FeeMappingDto>> Handle(GetFeeMappingsQuery request, CancellationToken cancellationToken)
    {
        // The repository sets the order, and Select keeps it, so callers get the mappings in
        // priority order.
        var mappings = await _feeMappingRepository.GetOrderedByPriorityAsync(request.Platform, cancellationToken);

        // Typed ids are unwrapped to their raw values, and TargetAccountId stays null when a
        // mapping has no account.
        return mappings.Select(m => new FeeMappingDto
        {
            Id = m.Id.Value,
            Platform = m.Platform,
            MarketplaceKey = m.MarketplaceKey,
            MatchType = m.MatchType,
            TargetCategoryId = m.TargetCategoryId.Value,
            TargetAccountId = m.TargetAccountId?.Value,
            LineCategory = m.LineCategory,
            IsSystemDefault = m.IsSystemDefault,
            IsAutoApproved = m.IsAutoApproved,
            Description = m.Description,
            Priority = m.Priority,
            TimesApplied = m.TimesApplied
        }).ToList();
    }
}
