/*
 * Result of checking whether imported order data covers a requested date range.
 */
namespace RenlaRa.Application.Amazon.Queries;

public record AmazonDataAvailabilityResult(
    bool HasDataInRange,
    int OrdersInRange,
    DateOnly? EarliestOrder,
    DateOnly? LatestOrder,
    DateTime? LastImport);
