/*
 * Handles the recent-runs query by asking the recategorization repository for query.Count runs and
 * projecting each domain run into a flat RecategorizationRunDto, field by field.
 */
using MediatR;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.AI.Queries;

/// <summary>Returns the most recent recategorization runs.</summary>
public class GetRecategorizationRunsQueryHandler
    : IRequestHandler<GetRecategorizationRunsQuery, IReadOnlyList<RecategorizationRunDto>>
{
    private readonly IRecategorizationRepository _repository;

    public GetRecategorizationRunsQueryHandler(IRecategorizationRepository repository)
        => _repository = repository;

    public async Task<IReadOnlyList<RecategorizationRunDto>> Handle(
        GetRecategorizationRunsQuery query, CancellationToken ct)
    {
        // Count defaults to 10 in the query record, and the handler does no extra ordering or
        // limiting of what the repository returns.
        var runs = await _repository.GetRecentRunsAsync(query.Count, ct);

        // Id is unwrapped from its typed run id to the raw Value, and ToList materialises the
        // projection before it is returned.
        return runs.Select(r => new RecategorizationRunDto
        {
            Id = r.Id.Value,
            StartedAt = r.StartedAt,
            CompletedAt = r.CompletedAt,
            TotalTransactions = r.TotalTransactions,
            ChangedCount = r.ChangedCount,
            AmazonMatchedCount = r.AmazonMatchedCount,
            ConflictCount = r.ConflictCount,
            ProvidersUsed = r.ProvidersUsed,
            IsReverted = r.IsReverted,
            RevertedAt = r.RevertedAt,
            CanRevert = r.CanRevert
        }).ToList();
    }
}
