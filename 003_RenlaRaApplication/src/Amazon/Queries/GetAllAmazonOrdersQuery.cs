using MediatR;
using RenlaRa.Application.Amazon.DTOs;
using RenlaRa.Domain.Amazon;

namespace RenlaRa.Application.Amazon.Queries;

/// <summary>
/// Query to get all Amazon orders with optional filtering.
/// </summary>
public record GetAllAmazonOrdersQuery : IRequest<AmazonOrderListResult>
{
    /// <summary>
    /// Start date for filtering (optional).
    /// </summary>
    public DateOnly? StartDate { get; init; }

    /// <summary>
    /// End date for filtering (optional).
    /// </summary>
    public DateOnly? EndDate { get; init; }

    /// <summary>
    /// Search text - matches order ID, item summaries, product titles, or amount (optional).
    /// </summary>
    public string? SearchText { get; init; }

    /// <summary>
    /// Filter by match status (optional).
    /// </summary>
    public AmazonMatchStatus? StatusFilter { get; init; }

    /// <summary>
    /// Minimum order amount (optional).
    /// </summary>
    public decimal? MinAmount { get; init; }

    /// <summary>
    /// Maximum order amount (optional).
    /// </summary>
    public decimal? MaxAmount { get; init; }

    /// <summary>
    /// Maximum number of orders to return. Defaults to 5000.
    /// </summary>
    public int Limit { get; init; } = 5000;
}

/// <summary>
/// Result of getting all orders.
/// </summary>
public record AmazonOrderListResult
{
    /// <summary>
    /// List of order summaries.
    /// </summary>
    public IReadOnlyList<AmazonOrderSummaryDto> Orders { get; init; } = Array.Empty<AmazonOrderSummaryDto>();

    /// <summary>
    /// Total count of orders matching the filter.
    /// </summary>
    public int TotalCount { get; init; }

    /// <summary>
    /// Counts by match status.
    /// </summary>
    public Dictionary<AmazonMatchStatus, int> StatusCounts { get; init; } = new();
}

/// <summary>
/// Handler for GetAllAmazonOrdersQuery.
/// </summary>
public class GetAllAmazonOrdersQueryHandler : IRequestHandler<GetAllAmazonOrdersQuery, AmazonOrderListResult>
{
    private readonly IAmazonOrderRepository _repository;

    public GetAllAmazonOrdersQueryHandler(IAmazonOrderRepository repository)
    {
        _repository = repository;
    }

    public async Task<AmazonOrderListResult> Handle(GetAllAmazonOrdersQuery request, CancellationToken ct)
    {
        // Fetches twice the limit before filtering in memory, so orders beyond that many are never
        // seen by any filter; TotalCount and StatusCounts only cover this fetched window.
        var allOrders = await _repository.GetAllWithItemsAsync(request.Limit * 2, ct);

        // Apply filters
        var filteredOrders = allOrders.AsEnumerable();

        if (request.StartDate.HasValue)
        {
            filteredOrders = filteredOrders.Where(o => o.ShipDate >= request.StartDate.Value);
        }

        if (request.EndDate.HasValue)
        {
            filteredOrders = filteredOrders.Where(o => o.ShipDate <= request.EndDate.Value);
        }

        if (request.StatusFilter.HasValue)
        {
            filteredOrders = filteredOrders.Where(o => o.MatchStatus == request.StatusFilter.Value);
        }

        if (request.MinAmount.HasValue)
        {
            filteredOrders = filteredOrders.Where(o => o.GrandTotal >= request.MinAmount.Value);
        }

        if (request.MaxAmount.HasValue)
        {
            filteredOrders = filteredOrders.Where(o => o.GrandTotal <= request.MaxAmount.Value);
        }

        // Expand search to include product item names
        if (!string.IsNullOrWhiteSpace(request.SearchText))
        {
            // Lowercasing both sides with the invariant culture gives a case-insensitive substring
            // match that does not depend on the server's culture.
            var searchLower = request.SearchText.ToLowerInvariant();

            // Check if search is a number that might be an amount
            var amountSearchText = request.SearchText.TrimStart('$', ' ');
            // TryParse uses the current culture, so the decimal separator accepted depends on the
            // host.
            var isAmountSearch = decimal.TryParse(amountSearchText, out var searchAmount);

            // Search terms are OR-ed together but the whole search is AND-ed with the earlier
            // filters. An amount match accepts totals within one cent either way, so 12.50 matches
            // 12.505 but not 12.51.
            filteredOrders = filteredOrders.Where(o =>
                o.OrderId.ToLowerInvariant().Contains(searchLower) ||
                o.ItemsSummary.ToLowerInvariant().Contains(searchLower) ||
                o.Items.Any(i => i.ProductTitle.ToLowerInvariant().Contains(searchLower)) ||
                (isAmountSearch && Math.Abs(o.GrandTotal - searchAmount) < 0.01m));
        }

        // Materialized once so the count, the status tallies and the page all come from the same
        // filtered set, not re-run lazily three times.
        var filtered = filteredOrders.ToList();
        var totalCount = filtered.Count;
        // Statuses with no matching orders are absent from the dictionary rather than present with
        // zero.
        var statusCounts = filtered
            .GroupBy(o => o.MatchStatus)
            .ToDictionary(g => g.Key, g => g.Count());

        // Newest shipments first, with import time breaking ties so orders sharing a ship date
        // keep a stable order before the limit cuts the list.
        var summaries = filtered
            .OrderByDescending(o => o.ShipDate)
            .ThenByDescending(o => o.ImportedAt)
            .Take(request.Limit)
            .Select(o => new AmazonOrderSummaryDto
            {
                Id = o.Id.Value,
                OrderId = o.OrderId,
                OrderDate = o.OrderDate,
                ShipDate = o.ShipDate,
                GrandTotal = o.GrandTotal,
                ItemsSummary = o.ItemsSummary,
                ItemCount = o.ItemCount,
                MatchStatus = o.MatchStatus,
                MatchConfidence = o.MatchConfidence,
                OrderStatus = o.Status,
                CategoryId = o.CategoryId,
                CategoryPath = o.CategoryPath,
                ChargeIdentifier = o.ChargeIdentifier
            })
            .ToList();

        return new AmazonOrderListResult
        {
            Orders = summaries,
            TotalCount = totalCount,
            StatusCounts = statusCounts
        };
    }
}
