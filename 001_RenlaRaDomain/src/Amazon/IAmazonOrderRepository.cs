/*
 * Declares storage for AmazonOrder rows, each a single order inside a charge, with reads by order
 * ID, charge identifier, match status and matched transaction. Add, Update and Delete return no
 * task, while UpdateAsync offers an awaitable update alongside Update.
 */
namespace RenlaRa.Domain.Amazon;

public interface IAmazonOrderRepository
{
    Task<AmazonOrder?> GetByIdAsync(AmazonOrderId id, CancellationToken ct = default);
    Task<AmazonOrder?> GetByIdWithItemsAsync(AmazonOrderId id, CancellationToken ct = default);
    Task<AmazonOrder?> GetBySignatureAsync(string signature, CancellationToken ct = default);
    Task<IReadOnlyList<AmazonOrder>> GetUnmatchedAsync(CancellationToken ct = default);
    /// <summary>
    /// MarkAsSplitPayment, MarkForManualReview and SetSplitPaymentData each set MatchStatus to
    /// ReviewRequired, which is the review state these orders enter.
    /// </summary>
    Task<IReadOnlyList<AmazonOrder>> GetNeedingReviewAsync(CancellationToken ct = default);
    Task<IReadOnlyList<AmazonOrder>> GetByDateRangeAsync(DateOnly start, DateOnly end, CancellationToken ct = default);
    Task<IReadOnlyList<AmazonOrder>> GetByOrderIdAsync(string orderId, CancellationToken ct = default);
    Task<IReadOnlyList<AmazonOrder>> GetAllWithItemsAsync(int limit = 100, CancellationToken ct = default);
    Task<IReadOnlyList<AmazonOrder>> GetByMatchStatusAsync(AmazonMatchStatus status, CancellationToken ct = default);
    Task<Dictionary<AmazonMatchStatus, int>> GetMatchStatusCountsAsync(CancellationToken ct = default);
    Task<DateOnly?> GetEarliestShipDateAsync(CancellationToken ct = default);
    Task<DateOnly?> GetLatestShipDateAsync(CancellationToken ct = default);
    Task<DateTime?> GetLastSyncTimeAsync(CancellationToken ct = default);
    Task<decimal> GetTotalSpentAsync(CancellationToken ct = default);
    Task<bool> ExistsBySignatureAsync(string signature, CancellationToken ct = default);
    /// <summary>
    /// ChargeIdentifier on an order is a denormalized copy filled from the parent charge and stays
    /// null until then; this returns one order even though several orders can share one charge.
    /// </summary>
    Task<AmazonOrder?> GetByChargeIdentifierAsync(string chargeIdentifier, CancellationToken ct = default);
    Task<AmazonOrder?> GetByChargeIdentifierStartsWithAsync(string partialChargeId, CancellationToken ct = default);
    Task<AmazonOrder?> GetByMatchedTransactionIdAsync(Guid transactionId, CancellationToken ct = default);
    void Add(AmazonOrder order);
    void Update(AmazonOrder order);
    Task UpdateAsync(AmazonOrder order, CancellationToken ct = default);
    void Delete(AmazonOrder order);
}
