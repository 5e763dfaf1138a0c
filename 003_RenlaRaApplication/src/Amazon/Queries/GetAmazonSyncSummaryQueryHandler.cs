/*
 * Builds the Amazon sync dashboard summary by combining per-status order counts, the last sync
 * time, the total spent and a short list of recent orders into one AmazonSyncSummaryDto. All of
 * these come from the order repository, awaited one after another on the same cancellation token.
 */
using MediatR;
using RenlaRa.Application.Amazon.DTOs;
using RenlaRa.Domain.Amazon;

namespace RenlaRa.Application.Amazon.Queries;

public class GetAmazonSyncSummaryQueryHandler : IRequestHandler<GetAmazonSyncSummaryQuery, AmazonSyncSummaryDto>
{
    private readonly IAmazonOrderRepository _repository;

    public GetAmazonSyncSummaryQueryHandler(IAmazonOrderRepository repository)
    {
        _repository = repository;
    }

    public async Task<AmazonSyncSummaryDto> Handle(GetAmazonSyncSummaryQuery request, CancellationToken ct)
    {
        var statusCounts = await _repository.GetMatchStatusCountsAsync(ct);
        // The total sums every status in the dictionary, so statuses other than the four read
        // below still count; for example, counts of Matched 3, Unmatched 2 and one other status 1
        // give a total of 6, while the four fields add up to 5.
        var totalOrders = statusCounts.Values.Sum();
        // GetValueOrDefault yields 0 for a status with no entry, so a status that has no orders
        // reports zero instead of throwing.
        var matchedCount = statusCounts.GetValueOrDefault(AmazonMatchStatus.Matched, 0);
        var splitCreatedCount = statusCounts.GetValueOrDefault(AmazonMatchStatus.SplitCreated, 0);
        var needsReviewCount = statusCounts.GetValueOrDefault(AmazonMatchStatus.ReviewRequired, 0);
        var unmatchedCount = statusCounts.GetValueOrDefault(AmazonMatchStatus.Unmatched, 0);

        var lastSyncTime = await _repository.GetLastSyncTimeAsync(ct);
        var totalSpent = await _repository.GetTotalSpentAsync(ct);

        // Get recent orders for display
        var recentOrders = await _repository.GetAllWithItemsAsync(10, ct);

        // Flattens each order into a summary DTO and unwraps the strongly typed Id to its raw
        // value; ToList runs the projection before the list goes into the result.
        var recentOrdersDto = recentOrders.Select(o => new AmazonOrderSummaryDto
        {
            Id = o.Id.Value,
            OrderId = o.OrderId,
            ShipDate = o.ShipDate,
            GrandTotal = o.GrandTotal,
            ItemsSummary = o.ItemsSummary,
            ItemCount = o.ItemCount,
            MatchStatus = o.MatchStatus,
            MatchConfidence = o.MatchConfidence,
            OrderStatus = o.Status
        }).ToList();

        return new AmazonSyncSummaryDto
        {
            TotalOrders = totalOrders,
            MatchedCount = matchedCount,
            SplitCreatedCount = splitCreatedCount,
            NeedsReviewCount = needsReviewCount,
            UnmatchedCount = unmatchedCount,
            TotalSpent = totalSpent,
            LastSyncTime = lastSyncTime,
            RecentOrders = recentOrdersDto
        };
    }
}
