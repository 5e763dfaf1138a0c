using MediatR;

namespace RenlaRa.Application.Amazon.Commands;

/// <summary>
/// Imports an Amazon Orders report and, when given, the Reconciliation report that links
/// charges to orders.
/// </summary>
public record ImportAmazonReportsCommand : IRequest<ImportAmazonReportsResult>
{
    public string OrdersCsvContent { get; init; } = string.Empty;

    /// <summary>
    /// Null or blank skips charge import and the coverage check.
    /// </summary>
    public string? ReconciliationCsvContent { get; init; }
}

/// <summary>
/// Counts of one import run. DateRangeWarning is set when the Reconciliation report does not
/// cover the orders' ship dates.
/// </summary>
public record ImportAmazonReportsResult
{
    public bool Success { get; init; }
    public string? ErrorMessage { get; init; }
    public int OrdersImported { get; init; }
    public int OrdersUpdated { get; init; }
    public int OrdersSkipped { get; init; }
    public int ChargesImported { get; init; }
    public int ChargesUpdated { get; init; }
    public int ChargeOrderLinksCreated { get; init; }
    public DateOnly? OrdersStartDate { get; init; }
    public DateOnly? OrdersEndDate { get; init; }
    public DateOnly? ReconciliationStartDate { get; init; }
    public DateOnly? ReconciliationEndDate { get; init; }
    public bool ReconciliationComplete { get; init; }
    public string? DateRangeWarning { get; init; }

    public static ImportAmazonReportsResult Succeeded(
        int ordersImported,
        int ordersUpdated,
        int ordersSkipped,
        int chargesImported,
        int chargesUpdated,
        int chargeOrderLinksCreated,
        DateOnly? ordersStartDate,
        DateOnly? ordersEndDate,
        DateOnly? reconciliationStartDate,
        DateOnly? reconciliationEndDate,
        bool reconciliationComplete,
        string? dateRangeWarning) => new()
    {
        Success = true,
        OrdersImported = ordersImported,
        OrdersUpdated = ordersUpdated,
        OrdersSkipped = ordersSkipped,
        ChargesImported = chargesImported,
        ChargesUpdated = chargesUpdated,
        ChargeOrderLinksCreated = chargeOrderLinksCreated,
        OrdersStartDate = ordersStartDate,
        OrdersEndDate = ordersEndDate,
        ReconciliationStartDate = reconciliationStartDate,
        ReconciliationEndDate = reconciliationEndDate,
        ReconciliationComplete = reconciliationComplete,
        DateRangeWarning = dateRangeWarning
    };

    /// <summary>
    /// All counts stay zero on failure.
    /// </summary>
    public static ImportAmazonReportsResult Failed(string errorMessage) => new()
    {
        Success = false,
        ErrorMessage = errorMessage
    };
}
