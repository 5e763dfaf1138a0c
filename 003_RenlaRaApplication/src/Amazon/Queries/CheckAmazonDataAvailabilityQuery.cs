/*
 * Checks whether imported Amazon orders exist near a transaction date. It asks the repository for
 * orders within DateToleranceDays on either side of that date. It reports how many were found, the
 * earliest and latest ship dates among them, and the last sync time. The last sync time is fetched
 * and returned whether or not any orders fall in the window.
 */
using MediatR;
using RenlaRa.Domain.Amazon;

namespace RenlaRa.Application.Amazon.Queries;

/// <summary>
/// Query to check if Amazon order data is available for a given date range.
/// Used to warn users during import if Amazon data hasn't been synced.
/// </summary>
public record CheckAmazonDataAvailabilityQuery(
    DateOnly TransactionDate,
    int DateToleranceDays = 7) : IRequest<AmazonDataAvailabilityResult>;

/// <summary>
/// Handler for CheckAmazonDataAvailabilityQuery.
/// </summary>
public class CheckAmazonDataAvailabilityQueryHandler : IRequestHandler<CheckAmazonDataAvailabilityQuery, AmazonDataAvailabilityResult>
{
    private readonly IAmazonOrderRepository _repository;

    public CheckAmazonDataAvailabilityQueryHandler(IAmazonOrderRepository repository)
    {
        _repository = repository;
    }

    public async Task<AmazonDataAvailabilityResult> Handle(
        CheckAmazonDataAvailabilityQuery request,
        CancellationToken ct)
    {
        // The window is symmetric around the date: day D with the default tolerance of 7 becomes
        // D-7 through D+7.
        var fromDate = request.TransactionDate.AddDays(-request.DateToleranceDays);
        var toDate = request.TransactionDate.AddDays(request.DateToleranceDays);

        var orders = await _repository.GetByDateRangeAsync(fromDate, toDate, ct);
        // This value is read even when no orders match, so callers can tell how recent the data
        // is.
        var lastSync = await _repository.GetLastSyncTimeAsync(ct);

        // Returning early keeps Min and Max from running on an empty list.
        if (orders.Count == 0)
        {
            return new AmazonDataAvailabilityResult(
                HasDataInRange: false,
                OrdersInRange: 0,
                EarliestOrder: null,
                LatestOrder: null,
                LastImport: lastSync);
        }

        // Earliest and latest come from ShipDate, not OrderDate.
        return new AmazonDataAvailabilityResult(
            HasDataInRange: true,
            OrdersInRange: orders.Count,
            EarliestOrder: orders.Min(o => o.ShipDate),
            LatestOrder: orders.Max(o => o.ShipDate),
            LastImport: lastSync);
    }
}
